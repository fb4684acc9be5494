/*
 * Gathers several server-fed data objects: WebRTC call settings split into audio, ICE, negotiation
 * and QoS groups, directory contacts, organisations, phonebook entries and phone numbers, plus
 * paged list wrappers for three of them. Every type follows one parsing pattern: a string overload
 * parses text and defers to a node overload. The node overload rejects non-objects, optionally
 * descends into one named child, maps fixed JSON keys through UtilJson, and returns null if any
 * step throws. List wrappers walk an array, hand each element to the item parser, keep only
 * non-null results and then record the kept count. PhoneNumber alone can also be written back to
 * JSON, using the same keys it reads.
 */
using System;
using System.Collections.Generic;
using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// Object that contains parameters that come into force once a WebRTC call is established (after acceptance).
    /// </summary>
    public class AudioWebRTCSettings
    {
        /// <summary>
        /// Construction from json string
        /// </summary>
        public static AudioWebRTCSettings FromJson(string jsonString, string nodeName = null)
        {
            // Parses the text with JSON.Parse and passes the resulting node on with the same
            // nodeName, so both overloads share the checks and the null-on-failure rule below.
            return FromJson(JSON.Parse(jsonString), nodeName);
        }


        /// <summary>
        /// Construction from json object
        /// </summary>
        public static AudioWebRTCSettings FromJson(JSONNode jsonNode, string nodeName = null)
        {
            // Non-object input, such as an array or a bare value, yields null rather than a
            // default settings object, so callers must handle null before reading Dtx or the bit
            // rate.
            if (jsonNode == null || !jsonNode.IsObject)
            {
                return null;
            }
            if (!string.IsNullOrWhiteSpace(nodeName))
            {
                // The recursive call omits nodeName, so only one level is followed. FromJson(root,
                // "audio") maps root["audio"], and a string such as "a.b" is looked up as a single
                // key.
                return FromJson(jsonNode[nodeName]);
            }

            try
            {
                // The bit rate key is read all in lower case, "maxaveragebitrate", which matches
                // the name in the RainbowJsonSpecificName attribute on MaxAverageBitRate; the two
                // flags use camelCase keys. The value UtilJson.AsInt returns for a missing or
                // non-numeric entry is kept as is.
                var audioWebRTCSettings = new AudioWebRTCSettings
                {
                    Dtx = UtilJson.AsBoolean(jsonNode, "dtx"),
                    VoiceActivityDetection = UtilJson.AsBoolean(jsonNode, "voiceActivityDetection"),
                    MaxAverageBitRate = UtilJson.AsInt(jsonNode, "maxaveragebitrate"),
                };

                return audioWebRTCSettings;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// DTX setting that will be used in call SDPs to allow Cloud
        /// to modify its local SDP (or ignore received modifications)
        /// </summary>
        public bool Dtx { get; set; }

        /// <summary>
        /// VAD setting that will be used in call SDPs to allow Cloud
        /// to modify its local SDP (or ignore received modifications)
        /// </summary>
        public bool VoiceActivityDetection { get; set; }

        /// <summary>
        /// Max average bit rate setting that will be used in call SDPs
        /// to allow Cloud to modify its local SDP (or ignore received modifications)
        /// </summary>
        [RainbowJsonSpecificName("maxaveragebitrate")]
        public int MaxAverageBitRate { get; set; }
    }

    /// <summary>
    /// Holds ICE-related connection options parsed from the server. Everything except the candidate
    /// pool size is kept as a raw string, and no value is checked against an allowed set here.
    /// </summary>
    public class IceWebRTCSettings
    {
        /// <summary>
        /// Construction from json string
        /// </summary>
        public static IceWebRTCSettings FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }


        /// <summary>
        /// Construction from json object
        /// </summary>
        public static IceWebRTCSettings FromJson(JSONNode jsonNode, string nodeName = null)
        {
            // As in the other settings parsers, a null or non-object node returns null before any
            // field is read.
            if (jsonNode == null || !jsonNode.IsObject)
            {
                return null;
            }
            if (!string.IsNullOrWhiteSpace(nodeName))
            {
                return FromJson(jsonNode[nodeName]);
            }

            try
            {
                // Each key matches its property name in camelCase. bundlePolicy,
                // iceTransportPolicy and rtcpMuxPolicy keep the server's text unchanged, so
                // comparisons elsewhere must match its exact spelling.
                var iceWebRTCSettings = new IceWebRTCSettings
                {
                    BundlePolicy = UtilJson.AsString(jsonNode, "bundlePolicy"),
                    IceCandidatePoolSize = UtilJson.AsInt(jsonNode, "iceCandidatePoolSize"),
                    IceTransportPolicy = UtilJson.AsString(jsonNode, "iceTransportPolicy"),
                    RtcpMuxPolicy = UtilJson.AsString(jsonNode, "rtcpMuxPolicy"),
                    UseCandidate = UtilJson.AsString(jsonNode, "useCandidate"),
                };

                return iceWebRTCSettings;
            }
            catch { }

            return null;
        }

        public string BundlePolicy { get; set; }

        /// <summary>
        /// Stored as received, with no lower or upper bound applied.
        /// </summary>
        public int IceCandidatePoolSize { get; set; }

        public string IceTransportPolicy { get; set; }

        public string RtcpMuxPolicy { get; set; }

        public string UseCandidate { get; set; }
    }

    /// <summary>
    /// Holds two negotiation switches and a list of strings read from the iceFiltering key; the
    /// values are filled only by FromJson or by direct assignment.
    /// </summary>
    public class NegotiationWebRTCSettings
    {
        /// <summary>
        /// Construction from json string
        /// </summary>
        public static NegotiationWebRTCSettings FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }


        /// <summary>
        /// Construction from json object
        /// </summary>
        public static NegotiationWebRTCSettings FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
            {
                return null;
            }
            if (!string.IsNullOrWhiteSpace(nodeName))
            {
                // Descends into the named child once; if that child is missing or not an object,
                // the recursive call returns null.
                return FromJson(jsonNode[nodeName]);
            }

            try
            {
                // UnifiedPlan and Trickle come through UtilJson.AsBoolean. IceFiltering comes
                // through UtilJson.AsStringList, so its list instance is whatever that helper
                // builds, including when the key is missing.
                var negotiationWebRTCSettings = new NegotiationWebRTCSettings
                {
                    UnifiedPlan = UtilJson.AsBoolean(jsonNode, "unifiedPlan"),
                    Trickle = UtilJson.AsBoolean(jsonNode, "trickle"),
                    IceFiltering = UtilJson.AsStringList(jsonNode, "iceFiltering"),
                };

                return negotiationWebRTCSettings;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Both flags default to false on a directly created instance and are otherwise set only by
        /// FromJson.
        /// </summary>
        public bool UnifiedPlan { get; set; }

        public bool Trickle { get; set; }

        /// <summary>
        /// Has no initializer, so an instance created with new NegotiationWebRTCSettings() holds
        /// null here until it is assigned.
        /// </summary>
        public List<string> IceFiltering { get; set; }
    }

    /// <summary>
    /// A directory contact record with two lists of phone numbers and basic identity fields. It has
    /// no display method and is built only through FromJson or by direct assignment.
    /// </summary>
    public class O365AdContact
    {

        /// <summary>
        /// Construction from json string containing all Array datas
        /// </summary>
        public static O365AdContact FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }


        /// <summary>
        /// Construction from json object containing all datas (for connected user)
        /// </summary>
        public static O365AdContact FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
            {
                return null;
            }
            if (!string.IsNullOrWhiteSpace(nodeName))
            {
                return FromJson(jsonNode[nodeName]);
            }

            try
            {
                // The two phone lists are read with UtilJson.AsStringList and the other fields as
                // strings. Number is a single value kept apart from the lists, and none of these
                // values is checked for format here.
                var oaAdContact = new O365AdContact
                {
                    Oid = UtilJson.AsString(jsonNode, "oid"),

                    MobilePhonesE164 = UtilJson.AsStringList(jsonNode, "mobilePhonesE164"),
                    BusinessPhonesE164 = UtilJson.AsStringList(jsonNode, "businessPhonesE164"),

                    Number = UtilJson.AsString(jsonNode, "number"),

                    FirstName = UtilJson.AsString(jsonNode, "firstName"),
                    LastName = UtilJson.AsString(jsonNode, "lastName"),
                    JobTitle = UtilJson.AsString(jsonNode, "jobTitle"),
                    Mail = UtilJson.AsString(jsonNode, "mail")

                };

                return oaAdContact;
            }
            catch { }

            return null;
        }

        public string Oid { get; set; }
        /// <summary>
        /// Neither list has an initializer, so a directly created contact holds null for both.
        /// </summary>
        public List<string> MobilePhonesE164 { get; set; }

        public List<string> BusinessPhonesE164 { get; set; }
        public string Number { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string JobTitle { get; set; }

        public string Mail { get; set; }
    }

    /// <summary>
    /// This object is a list of O365AdContact enriched by paging capacity
    /// </summary>
    class O365AdContactsListData : ListWithOffset<O365AdContact>
    {
        public static new O365AdContactsListData FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static new O365AdContactsListData FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
            {
                return null;
            }
            if (!string.IsNullOrWhiteSpace(nodeName))
            {
                return FromJson(jsonNode[nodeName]);
            }

            try
            {
                var res = new O365AdContactsListData();
                // Paging values come first from the whole node. When "data" is an array, SetValues
                // is called again with the number of contacts that parsed. A "data" entry that is
                // missing or not an array leaves Data unassigned here.
                res.SetValues(jsonNode);

                var jsonData = jsonNode["data"];
                if (jsonData != null && jsonData.IsArray)
                {
                    res.Data = new List<O365AdContact>();
                    foreach (KeyValuePair<string, JSONNode> kval in jsonData)
                    {
                        // Elements that are not objects, or that throw while mapping, come back
                        // null and are skipped, so the list may be shorter than the array.
                        var element = O365AdContact.FromJson(kval);
                        if (element != null)
                        {
                            res.Data.Add(element);
                        }
                    }
                    res.SetValues(res.Data.Count);
                }

                return res;
            }
            catch { }

            return null;
        }
    }

    /// <summary>
    /// An organisation record with an id, a name, a creation date, visibility text and a developers
    /// flag. It overrides ToString with a single fixed layout instead of the detail levels the
    /// other models offer.
    /// </summary>
    public class Organisation
    {

        /// <summary>
        /// Construction from json string containing all Array datas
        /// </summary>
        public static Organisation FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }


        /// <summary>
        /// Construction from json object containing all datas (for connected user)
        /// </summary>
        public static Organisation FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
            {
                return null;
            }
            if (!string.IsNullOrWhiteSpace(nodeName))
            {
                return FromJson(jsonNode[nodeName]);
            }

            try
            {
                // CreationDate takes whatever UtilJson.AsDateTime returns, replacing the
                // DateTime.MinValue property default. That default is seen only on instances built
                // with new Organisation().
                var organisation = new Organisation
                {
                    Id = UtilJson.AsString(jsonNode, "id"),
                    Name = UtilJson.AsString(jsonNode, "name"),
                    CreationDate = UtilJson.AsDateTime(jsonNode, "creationDate"),
                    Visibility = UtilJson.AsString(jsonNode, "visibility"),
                    IsDevelopers = UtilJson.AsBoolean(jsonNode, "isDevelopers"),
                };

                return organisation;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Id, Name and Visibility are kept as the server's strings, and Visibility is not checked
        /// against any set of values here.
        /// </summary>
        public string Id { get; set; }

        public string Name { get; set; }

        public DateTime CreationDate { get; set; } = DateTime.MinValue;

        public string Visibility { get; set; }

        public bool IsDevelopers { get; set; }

        /// <summary>
        /// Every field, the first included, is prefixed with Util.LogElementSeparator(). Name is
        /// passed through Util.LogString while the other fields print as stored. CreationDate uses
        /// the round-trip "o" format, for example 0001-01-01T00:00:00.0000000 when it was never
        /// set.
        /// </summary>
        public override string ToString()
        {
            string separator = Util.LogElementSeparator();
            string res = $"{separator}Id:[{Id}]" +
                         $"{separator}Name:[{Util.LogString(Name)}]" +
                         $"{separator}CreationDate:[{CreationDate.ToString("o")}]" +
                         $"{separator}Visibility:[{Visibility}]" +
                         $"{separator}IsDevelopers:[{IsDevelopers}]";
            return res;
        }

    }

    /// <summary>
    /// This object is a list of Organisation enriched by paging capacity
    /// </summary>
    public class OrganisationsListData : ListWithOffset<Organisation>
    {
        public static new OrganisationsListData FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static new OrganisationsListData FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
            {
                return null;
            }
            if (!string.IsNullOrWhiteSpace(nodeName))
            {
                return FromJson(jsonNode[nodeName]);
            }

            try
            {
                var res = new OrganisationsListData();
                // Uses the same two-step SetValues order as the other list wrappers: the whole
                // node first, then the count of organisations kept, the second call only when
                // "data" is an array.
                res.SetValues(jsonNode);

                var jsonData = jsonNode["data"];
                if (jsonData != null && jsonData.IsArray)
                {
                    res.Data = new List<Organisation>();
                    foreach (KeyValuePair<string, JSONNode> kval in jsonData)
                    {
                        // Each array element is handed to Organisation.FromJson, and null results,
                        // from non-object elements or failed mapping, are dropped.
                        var element = Organisation.FromJson(kval);
                        if (element != null)
                        {
                            res.Data.Add(element);
                        }
                    }
                    res.SetValues(res.Data.Count);
                }

                return res;
            }
            catch { }

            return null;
        }
    }
    /// <summary>
    /// This object represents a phonebook.
    /// It allows contacts who are member a the same organizationId to sare their phonebook and call each other by using only the phone number. 
    /// </summary>
    public class Phonebook
    {
        /// <summary>
        /// Construction from json string containing all Array datas
        /// </summary>
        public static Phonebook FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }


        /// <summary>
        /// Construction from json object containing all datas (for connected user)
        /// </summary>
        public static Phonebook FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
            {
                return null;
            }
            if (!string.IsNullOrWhiteSpace(nodeName))
            {
                return FromJson(jsonNode[nodeName]);
            }

            try
            {
                // Maps four string keys (id, firstName, lastName and number), with no check here
                // that any of them is present.
                var phonebook = new Phonebook
                {

                    Id = UtilJson.AsString(jsonNode, "id"),
                    FirstName = UtilJson.AsString(jsonNode, "firstName"),
                    LastName = UtilJson.AsString(jsonNode, "lastName"),
                    Number = UtilJson.AsString(jsonNode, "number"),
                };

                return phonebook;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// New Phonebook id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Phonebook first name
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Phonebook last name
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Phonebook phone number which may not have been created on Rainbow
        /// </summary>
        public string Number { get; set; }
    }

    /// <summary>
    /// This object is a list of Phonebook enriched by paging capacity
    /// </summary>
    class PhonebooksListData : BasicListWithOffset
    {
        public static new PhonebooksListData FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static new PhonebooksListData FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
            {
                return null;
            }
            if (!string.IsNullOrWhiteSpace(nodeName))
            {
                return FromJson(jsonNode[nodeName]);
            }

            try
            {
                var res = new PhonebooksListData();
                res.SetValues(jsonNode);

                // Unlike the other list wrappers, this one derives from BasicListWithOffset, reads
                // its entries from "phoneBooks" rather than "data", and stores them in its own
                // PhoneBooks property. SetValues receives the kept count only when that array is
                // present.
                var jsonData = jsonNode["phoneBooks"];
                if (jsonData != null && jsonData.IsArray)
                {
                    res.PhoneBooks = new List<Phonebook>();
                    foreach (KeyValuePair<string, JSONNode> kval in jsonData)
                    {
                        // Entries that are not objects or fail to map are skipped, so
                        // PhoneBooks.Count, and the value given to SetValues, count only parsed
                        // entries.
                        var element = Phonebook.FromJson(kval);
                        if (element != null)
                        {
                            res.PhoneBooks.Add(element);
                        }
                    }
                    res.SetValues(res.PhoneBooks.Count);
                }

                return res;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// List of phonebooks values
        /// </summary>
        public List<Phonebook> PhoneBooks { get; set; } = null;
    }
    /// <summary>
    /// This object contains PhoneNumber information
    /// </summary>
    [RainbowJsonNeedSerialization]
    public class PhoneNumber
    {
        /// <summary>
        /// Construction from json string
        /// </summary>
        public static PhoneNumber FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Construction from json object
        /// </summary>
        public static PhoneNumber FromJson(JSONNode jsonNode, string nodeName = null)
        {
            // A null or non-object node returns null, so a caller reading a list of numbers must
            // expect null for malformed entries.
            if (jsonNode == null || !jsonNode.IsObject)
            {
                return null;
            }
            if (!string.IsNullOrWhiteSpace(nodeName))
            {
                return FromJson(jsonNode[nodeName]);
            }

            try
            {
                // The fifteen keys read here are exactly the ones ToJsonNode writes. A PhoneNumber
                // passed through ToJson and back through FromJson therefore keeps its values, as
                // far as the UtilJson conversions preserve them.
                var phoneNumber = new PhoneNumber
                {
                    PhoneNumberId = UtilJson.AsString(jsonNode, "phoneNumberId"),
                    Number = UtilJson.AsString(jsonNode, "number"),
                    NumberE164 = UtilJson.AsString(jsonNode, "numberE164"),
                    Country = UtilJson.AsString(jsonNode, "country"),
                    IsFromSystem = UtilJson.AsBoolean(jsonNode, "isFromSystem"),
                    IsMonitored = UtilJson.AsBoolean(jsonNode, "isMonitored"),
                    IsVisibleByOthers = UtilJson.AsBoolean(jsonNode, "isVisibleByOthers"),
                    ShortNumber = UtilJson.AsString(jsonNode, "shortNumber"),
                    InternalNumber = UtilJson.AsString(jsonNode, "internalNumber"),
                    SystemId = UtilJson.AsString(jsonNode, "systemId"),
                    PbxId = UtilJson.AsString(jsonNode, "pbxId"),
                    DeviceName = UtilJson.AsString(jsonNode, "deviceName"),
                    VoiceMailNumber = UtilJson.AsString(jsonNode, "voiceMailNumber"),
                    Type = UtilJson.AsString(jsonNode, "type"),
                    DeviceType = UtilJson.AsString(jsonNode, "deviceType"),
                };

                return phoneNumber;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Construction from json object
        /// </summary>
        public static string ToJson(PhoneNumber phoneNumber)
        {
            // Returns null when phoneNumber is null, when ToJsonNode returns null, or when
            // building or serialising the node throws. Otherwise it returns the JSON text of the
            // node.
            try
            {
                var node = PhoneNumber.ToJsonNode(phoneNumber);
                if (node != null)
                {
                    // This is the JSON node's own text rendering, not a display string of the
                    // PhoneNumber.
                    return node.ToString();
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Construction from PhoneNumber
        /// </summary>
        public static JSONNode ToJsonNode(PhoneNumber phoneNumber)
        {
            if (phoneNumber == null)
            {
                return null;
            }
            try
            {
                // Every property is added, including null strings from a partly filled instance.
                // How UtilJson.AddNode treats a null value decides whether such keys appear in the
                // output.
                var node = new JSONObject();

                UtilJson.AddNode(node, "phoneNumberId", phoneNumber.PhoneNumberId);
                UtilJson.AddNode(node, "number", phoneNumber.Number);
                UtilJson.AddNode(node, "numberE164", phoneNumber.NumberE164);
                UtilJson.AddNode(node, "country", phoneNumber.Country);
                UtilJson.AddNode(node, "isFromSystem", phoneNumber.IsFromSystem);
                UtilJson.AddNode(node, "isMonitored", phoneNumber.IsMonitored);
                UtilJson.AddNode(node, "isVisibleByOthers", phoneNumber.IsVisibleByOthers);
                UtilJson.AddNode(node, "shortNumber", phoneNumber.ShortNumber);
                UtilJson.AddNode(node, "internalNumber", phoneNumber.InternalNumber);
                UtilJson.AddNode(node, "systemId", phoneNumber.SystemId);
                UtilJson.AddNode(node, "pbxId", phoneNumber.PbxId);
                UtilJson.AddNode(node, "deviceName", phoneNumber.DeviceName);
                UtilJson.AddNode(node, "voiceMailNumber", phoneNumber.VoiceMailNumber);
                UtilJson.AddNode(node, "type", phoneNumber.Type);
                UtilJson.AddNode(node, "deviceType", phoneNumber.DeviceType);

                return node;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Phone number object constructor
        /// </summary>
        public PhoneNumber()
        {
        }

        /// <summary>
        /// Build a Phone number
        /// </summary>
        /// <param name="number"></param>
        /// <param name="country"></param>
        /// <param name="type"></param>
        /// <param name="deviceType"></param>
        public PhoneNumber(string number, string country, string type, string deviceType)
        {
            // Only these four fields are set. PhoneNumberId, NumberE164 and the other strings stay
            // null, the three flags stay false, and ToJsonNode receives them that way.
            Number = number;
            Country = country;
            Type = type;
            DeviceType = deviceType;
        }

        /// <summary>
        /// These properties carry no attributes of their own; the class carries
        /// RainbowJsonNeedSerialization, and FromJson and ToJsonNode use the camelCase forms of
        /// these names as keys.
        /// </summary>
        public string PhoneNumberId  { get; set; }

        public string Number { get; set; }
        public string NumberE164 { get; set; }

        public string Country { get; set; }

        public bool IsFromSystem { get; set; }

        public bool IsMonitored { get; set; }

        public bool IsVisibleByOthers { get; set; }

        public string ShortNumber { get; set; }

        public string InternalNumber { get; set; }

        public string SystemId { get; set; }

        public string PbxId { get; set; }

        public string DeviceName { get; set; }

        public string VoiceMailNumber { get; set; }

        public string Type { get; set; }

        public string DeviceType { get; set; }
    }

    /// <summary>
    /// Object that contains parameters regarding Quality of Service that come into force once a WebRTC call is established (after acceptance).
    /// </summary>
    public class QosWebRTCSettings
    {
        /// <summary>
        /// Construction from json string
        /// </summary>
        public static QosWebRTCSettings FromJson(string jsonString, string nodeName = null)
        {
            // Defers to the node overload with the same nodeName after parsing the text.
            return FromJson(JSON.Parse(jsonString), nodeName);
        }


        /// <summary>
        /// Construction from json object
        /// </summary>
        public static QosWebRTCSettings FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
            {
                return null;
            }
            if (!string.IsNullOrWhiteSpace(nodeName))
            {
                return FromJson(jsonNode[nodeName]);
            }

            try
            {
                // The two level keys are read with their capitals, "MOSMinLevel" and
                // "MOSWarningLevel", which matches the RainbowJsonNoCamelCase attribute on those
                // properties, while enableDSCP stays camelCase.
                var qOSWebRTCSettings = new QosWebRTCSettings
                {
                    EnableDSCP = UtilJson.AsBoolean(jsonNode, "enableDSCP"),
                    MOSMinLevel = UtilJson.AsInt(jsonNode, "MOSMinLevel"),
                    MOSWarningLevel = UtilJson.AsInt(jsonNode, "MOSWarningLevel"),
                };

                return qOSWebRTCSettings;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Enable DSCP value that will be used in call SDPs to allow Cloud
        /// to modify its local SDP (or ignore received modifications)
        /// </summary>
        public bool EnableDSCP { get; set; }

        /// <summary>
        /// Level at which an error is returned
        /// </summary>
        [RainbowJsonNoCamelCase]
        public int MOSMinLevel { get; set; }

        /// <summary>
        /// Level at which QOS status changes to 'warning'
        /// </summary>
        [RainbowJsonNoCamelCase]
        public int MOSWarningLevel { get; set; }
    }
}
