using Rainbow.Private;
using Rainbow.SimpleJSON;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Rainbow.Model
{
    /// <summary>
    /// This class contains informations about a contact
    /// </summary>
    [RainbowJsonNeedSerialization]
    [RainbowJsonSpecificParser]
    public class Contact
    {
        /// <summary>
        /// Contains technical data (jid,...)
        /// </summary>
        public Peer Peer { get; set; }

        /// <summary>
        /// Define if we want a contact fully formated.
        /// </summary>
        public bool FormatFull { get; set; }

        /// <summary>
        /// These internal fields are filled only by a full-format parse and are written back by
        /// ToJsonNode.
        /// </summary>
        internal string Jid_password { get; set; }
        internal string Jid_tel { get; set; }

        /// <summary>
        /// Contact login email.
        /// </summary>
        public string LoginEmail { get; set; }

        /// <summary>
        /// Contact firstname.
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Contact lastname.
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Contact nickname.
        /// </summary>
        public string NickName { get; set; }

        /// <summary>
        /// definit if the contact is in our roster.
        /// </summary>
        public bool InRoster { get; set; }

        /// <summary>
        /// Not used.
        /// </summary>
        public bool IsTv { get; set; }

        /// <summary>
        /// Contact title (Miss, Dr, ...).
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Contact job function.
        /// </summary>
        public string JobTitle { get; set; }

        /// <summary>
        /// Contact country code (ISO 3166-1 alpha-2 country code).
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// Contact state (California, ...).
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// Contact language (2-letter language code in ISO 639-1).
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Contact time zone (example: "Europe/Paris")
        /// </summary>
        public string Timezone { get; set; }

        /// <summary>
        /// Contact CompagnyId
        /// </summary>
        public string CompanyId { get; set; }

        /// <summary>
        /// CompanyName of the company for financial data
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// Indicates if you can see the contact presence
        /// </summary>
        public bool ShowPresence { get; set; }

        /// <summary>
        /// Indicates if the contact was terminated
        /// </summary>
        public bool IsTerminated { get; set; }

        /// <summary>
        /// Indicates the contact's terminated status
        /// </summary>
        public string TerminatedStatus { get; set; }

        /// <summary>
        /// Indicates if the contact is on evaluation mode
        /// </summary>
        public bool GuestMode { get; set; }

        /// <summary>
        /// Indicates if the contact is in default company
        /// </summary>
        public bool IsInDefaultCompany { get; set; }

        /// <summary>
        /// Indicates if the contact Active directory is available
        /// </summary>
        public bool IsADSearchAvailable { get; set; }

        /// <summary>
        /// Indicates if the contact wants to receive notification
        /// </summary>
        public bool IsAlertNotificationEnabled { get; set; }

        /// <summary>
        /// Date of the last update
        /// </summary>
        public DateTime LastUpdateDate { get; set; }

        /// <summary>
        /// Date of the last connection
        /// </summary>
        public DateTime LastLoginDate { get; set; }

        /// <summary>
        /// Date of the session opening
        /// </summary>
        public DateTime LoggedSince { get; set; }

        /// <summary>
        /// Date of the last connection end
        /// </summary>
        public DateTime LastSeenDate { get; set; }

        /// <summary>
        /// Date of the last avatar update
        /// </summary>
        public DateTime LastAvatarUpdateDate { get; set; }

        /// <summary>
        /// Date of the last email received when the contact was offline
        /// </summary>
        public DateTime LastOfflineMailReceivedDate { get; set; }

        /// <summary>
        /// Tags of the user
        /// </summary>
        public List<String> Tags { get; set; }

        /// <summary>
        /// Custom Data of the user
        /// </summary>
        public Dictionary<String, Object> CustomData { get; set; }

        /// <summary>
        /// Email list of the contact
        /// </summary>
        public List<EmailInfo> Emails { get; set; }

        /// <summary>
        /// Phone Number list of the contact
        /// </summary>
        public List<PhoneNumber> PhoneNumbers { get; set; }

        /// <summary>
        /// Calendar list of the contact
        /// </summary>
        public List<Calendar> Calendars { get; set; }

        /// <summary>
        /// This is a shallow copy. Peer, Tags, CustomData, Emails, PhoneNumbers and Calendars are
        /// shared with the source, so changing one of them changes both objects.
        /// </summary>
        internal Contact ShallowCopy()
        {
            return (Contact)MemberwiseClone();
        }

        /// <summary>
        /// Provide a displayable string.
        /// </summary>
        /// <param name="details">The presentation type.</param>
        /// <returns>
        /// The displayable string.
        /// </returns>
        public string ToString(string details = "medium") => ToStringInternal(false, details);

        /// <summary>
        /// Provide a displayable string.
        /// </summary>
        /// <returns>
        /// The displayable string.
        /// </returns>
        public override string ToString() => ToStringInternal(false, "medium");

        /// <summary>
        /// Provide a displayable string adapted to logs for language security.
        /// Use this method instead of ToString() to display this object through logs.
        /// </summary>
        /// <param name="details">The presentation type.</param>
        /// <returns>
        /// The displayable string securized for language.
        /// </returns>
        public string ToLogString(string details = "medium") => ToStringInternal(true, details);

        #region Internal
        /// <summary>
        /// (For internal usage) Provide a displayable string.
        /// </summary>
        /// <param name="asLog">Indicates if we its for log.</param>
        /// <param name="details">The presentation type.</param>
        /// <returns>
        /// The displayable string.
        /// </returns>
        internal string ToStringInternal(bool asLog, string details)
        {
            // Peer must be non-null. A Contact built without a Peer throws here.
            var EOL = Util.LogElementSeparator();

            // Output grows with detail. "small" gives Peer only. "medium" adds InRoster. Any other
            // value also adds the termination flag and the update dates.
            string result = Peer.ToStringInternal(asLog, details);
            if (details == "small")
                return result;

            result += EOL + $"InRoster:[{InRoster}]";

            // Details: mediums
            if (details == "medium")
                return result;

            result += EOL + $"IsTerminated:[{IsTerminated}]" + EOL + $"LastUpdateDate:[{LastUpdateDate:o}]" + EOL + $"LastAvatarUpdateDate:[{LastAvatarUpdateDate:o}]";

            return result;
        }
        #endregion

        #region JSON
        /// <summary>
        /// (For internal usage) Create an Contact from a JSON string
        /// </summary>
        /// <param name="formatFull"></param>
        /// <param name="jsonString">The JSON String</param>
        /// <param name="nodeName">The optional node to look</param>
        /// <returns>An instance of Contact or null in case of error</returns>
        public static Contact FromJson(bool formatFull, string jsonString, string nodeName = null)
        {
            // formatFull is passed through unchanged and decides how many fields the node overload
            // reads.
            return Contact.FromJson(formatFull, JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// (For internal usage) Create an Contact from a JSON Node
        /// </summary>
        /// <param name="formatFull"></param>
        /// <param name="jsonNode">The JSON String</param>
        /// <param name="nodeName">The optional node to look</param>
        /// <returns>An instance of Contact or null in case of error</returns>
        public static Contact FromJson(bool formatFull, JSONNode jsonNode, string nodeName = null)
        {
            // Null or non-object input gives null, and ContactsListData drops that entry.
            if (jsonNode is null || !jsonNode.IsObject)
                return null;
            // A nodeName descends one level and keeps the same formatFull.
            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(formatFull, jsonNode[nodeName]);

            try
            {
                Contact instance = new Contact();

                // Peer is always created, so ToStringInternal and ToJsonNode can dereference it
                // for parsed contacts.
                instance.Peer = new Peer();
                instance.Peer.Id = UtilJson.AsString(jsonNode, "id");
                instance.Peer.Jid = UtilJson.AsString(jsonNode, "jid_im");
                instance.Peer.DisplayName = UtilJson.AsString(jsonNode, "displayName");
                // Peer.Type is fixed to "user" whatever the JSON holds.
                instance.Peer.Type = "user";

                instance.FirstName = UtilJson.AsString(jsonNode, "firstName");
                instance.LastName = UtilJson.AsString(jsonNode, "lastName");
                instance.CompanyId = UtilJson.AsString(jsonNode, "companyId");
                instance.CompanyName = UtilJson.AsString(jsonNode, "companyName");
                instance.IsTerminated = UtilJson.AsBoolean(jsonNode, "isTerminated");
                instance.TerminatedStatus = UtilJson.AsString(jsonNode, "terminatedStatus");
                instance.LastUpdateDate = UtilJson.AsDateTime(jsonNode, "lastUpdateDate");
                instance.LastAvatarUpdateDate = UtilJson.AsDateTime(jsonNode, "lastAvatarUpdateDate");
                instance.LastLoginDate = UtilJson.AsDateTime(jsonNode, "lastLoginDate");
                instance.LoggedSince = UtilJson.AsDateTime(jsonNode, "loggedSince");
                instance.LastSeenDate = UtilJson.AsDateTime(jsonNode, "lastSeenDate");
                instance.GuestMode = UtilJson.AsBoolean(jsonNode, "guestMode");

                // With formatFull false, parsing stops here. Every field below, such as
                // LoginEmail, InRoster and the lists, keeps its default, and Peer.PhoneNumber is
                // never set.
                instance.FormatFull = formatFull;
                if (!formatFull)
                    return instance;


                instance.Jid_password = UtilJson.AsString(jsonNode, "jid_password");
                instance.Jid_tel = UtilJson.AsString(jsonNode, "jid_tel");
                instance.LoginEmail = UtilJson.AsString(jsonNode, "loginEmail");
                instance.NickName = UtilJson.AsString(jsonNode, "nickName");
                instance.InRoster = UtilJson.AsBoolean(jsonNode, "inRoster");
                instance.IsTv = UtilJson.AsBoolean(jsonNode, "isTv");

                instance.Title = UtilJson.AsString(jsonNode, "title");
                instance.JobTitle = UtilJson.AsString(jsonNode, "jobTitle");
                instance.Country = UtilJson.AsString(jsonNode, "country");
                instance.State = UtilJson.AsString(jsonNode, "state");
                instance.Language = UtilJson.AsString(jsonNode, "language");
                instance.Timezone = UtilJson.AsString(jsonNode, "timezone");

                instance.ShowPresence = UtilJson.AsBoolean(jsonNode, "showPresence");

                instance.IsInDefaultCompany = UtilJson.AsBoolean(jsonNode, "isInDefaultCompany");
                instance.IsADSearchAvailable = UtilJson.AsBoolean(jsonNode, "isADSearchAvailable");
                instance.IsAlertNotificationEnabled = UtilJson.AsBoolean(jsonNode, "isAlertNotificationEnabled");
                instance.LastOfflineMailReceivedDate = UtilJson.AsDateTime(jsonNode, "lastOfflineMailReceivedDate");
                instance.Tags = UtilJson.AsStringList(jsonNode, "tags");
                instance.CustomData = UtilJson.AsDictionaryOfStringAndObject(jsonNode, "customData");

                // Each list stays null when its key is missing or not an array. Entries that fail
                // to parse are dropped.
                JSONNode emailInfos = jsonNode["emails"];
                if (emailInfos is not null && emailInfos.IsArray)
                {
                    instance.Emails = new List<EmailInfo>();
                    foreach (var item in emailInfos)
                    {
                        EmailInfo email = EmailInfo.FromJson((JSONNode)item);
                        if (email != null)
                            instance.Emails.Add(email);
                    }
                }

                JSONNode phoneNumbers = jsonNode["phoneNumbers"];
                if (phoneNumbers is not null && phoneNumbers.IsArray)
                {
                    instance.PhoneNumbers = new List<PhoneNumber>();
                    foreach (var item in phoneNumbers)
                    {
                        PhoneNumber telephoneNumber = PhoneNumber.FromJson((JSONNode)item);
                        if (telephoneNumber != null)
                            instance.PhoneNumbers.Add(telephoneNumber);
                    }
                }

                JSONNode calendars = jsonNode["calendars"];
                if (calendars is not null && calendars.IsArray)
                {
                    instance.Calendars = new List<Calendar>();
                    foreach (var item in calendars)
                    {
                        Calendar calendar = Calendar.FromJson((JSONNode)item);
                        if (calendar != null)
                            instance.Calendars.Add(calendar);
                    }
                }

                // update Peer.PhoneNumber
                if (instance.PhoneNumbers?.Count > 0)
                {
                    foreach (var ph in instance.PhoneNumbers)
                    {
                        if (ph.Type == "work")
                        {
                            instance.Peer.PhoneNumber = ph.Number;
                            break;
                        }
                    }
                    // With no work entry, or a work entry whose number is empty, the first listed
                    // number is used. That number may itself be empty.
                    if (string.IsNullOrEmpty(instance.Peer.PhoneNumber))
                        instance.Peer.PhoneNumber = instance.PhoneNumbers[0].Number;
                }

                return instance;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// (For internal usage) Create a JSON String from an Contact object
        /// </summary>
        /// <param name="contact">The object to serialize</param>
        /// <returns>A JSOn string or null in case of error</returns>
        public static string ToJson(Contact contact)
        {
            // Any failure, or a null node, gives null rather than a partial JSON string.
            try
            {
                JSONNode obj = Contact.ToJsonNode(contact);
                if (obj != null)
                    return obj.ToString();
            }
            catch { }
            return null;
        }

        /// <summary>
        /// (For internal usage) Create a JSON Node from an Contact object
        /// </summary>
        /// <param name="contact">The object to serialize</param>
        /// <returns>A JSOn Node or null in case of error</returns>
        public static JSONNode ToJsonNode(Contact contact)
        {
            // A null contact gives null, and ToJson then returns null.
            if (contact is null)
                return null;

            try
            {
                // Peer must be non-null, or the first AddNode throws. The exception is caught and
                // the result is null.
                var instance = new JSONObject();

                UtilJson.AddNode(instance, "id", contact.Peer.Id);
                UtilJson.AddNode(instance, "jid_im", contact.Peer.Jid);
                UtilJson.AddNode(instance, "displayName", contact.Peer.DisplayName);
                UtilJson.AddNode(instance, "jid_password", contact.Jid_password);
                UtilJson.AddNode(instance, "jid_tel", contact.Jid_tel);
                UtilJson.AddNode(instance, "loginEmail", contact.LoginEmail);
                UtilJson.AddNode(instance, "firstName", contact.FirstName);
                UtilJson.AddNode(instance, "lastName", contact.LastName);
                UtilJson.AddNode(instance, "nickName", contact.NickName);
                // These fields are read from JSON only in full format. A contact parsed with
                // formatFull false serialises their default values.
                UtilJson.AddNode(instance, "inRoster", contact.InRoster);
                UtilJson.AddNode(instance, "isTv", contact.IsTv);

                UtilJson.AddNode(instance, "title", contact.Title);
                UtilJson.AddNode(instance, "jobTitle", contact.JobTitle);
                UtilJson.AddNode(instance, "country", contact.Country);
                UtilJson.AddNode(instance, "state", contact.State);
                UtilJson.AddNode(instance, "language", contact.Language);
                UtilJson.AddNode(instance, "timezone", contact.Timezone);
                UtilJson.AddNode(instance, "companyId", contact.CompanyId);
                UtilJson.AddNode(instance, "companyName", contact.CompanyName);

                UtilJson.AddNode(instance, "showPresence", contact.ShowPresence);

                UtilJson.AddNode(instance, "isTerminated", contact.IsTerminated);
                UtilJson.AddNode(instance, "terminatedStatus", contact.TerminatedStatus);
                UtilJson.AddNode(instance, "guestMode", contact.GuestMode);
                UtilJson.AddNode(instance, "isInDefaultCompany", contact.IsInDefaultCompany);
                UtilJson.AddNode(instance, "isADSearchAvailable", contact.IsADSearchAvailable);
                UtilJson.AddNode(instance, "isAlertNotificationEnabled", contact.IsAlertNotificationEnabled);
                // LastLoginDate, LoggedSince, LastSeenDate and CustomData are read by FromJson but
                // never written here, so a round trip loses them. Peer.PhoneNumber is not written
                // either.
                UtilJson.AddNode(instance, "lastUpdateDate", contact.LastUpdateDate);
                UtilJson.AddNode(instance, "lastAvatarUpdateDate", contact.LastAvatarUpdateDate);
                UtilJson.AddNode(instance, "lastOfflineMailReceivedDate", contact.LastOfflineMailReceivedDate);
                UtilJson.AddNode(instance, "tags", contact.Tags);
                // Empty or null lists are omitted, not written as [], so parsing them back gives
                // null lists.
                if (contact.Emails?.Count > 0)
                {
                    var jsonArray = new JSONArray();
                    foreach (var item in contact.Emails)
                    {
                        var email = EmailInfo.ToJsonNode(item);
                        if (email != null)
                            jsonArray.Add(email);
                    }
                    UtilJson.AddNode(instance, "emails", jsonArray);
                }
                if (contact.PhoneNumbers?.Count > 0)
                {
                    var jsonArray = new JSONArray();
                    foreach (var item in contact.PhoneNumbers)
                    {
                        var telephoneNumber = PhoneNumber.ToJsonNode(item);
                        if (telephoneNumber != null)
                            jsonArray.Add(telephoneNumber);
                    }
                    UtilJson.AddNode(instance, "phoneNumbers", jsonArray);
                }

                if (contact.Calendars?.Count > 0)
                {
                    var jsonArray = new JSONArray();
                    foreach (var item in contact.Calendars)
                    {
                        var calendar = Calendar.ToJsonNode(item);
                        if (calendar != null)
                            jsonArray.Add(calendar);
                    }
                    UtilJson.AddNode(instance, "calendars", jsonArray);
                }

                return instance;
            }
            catch { }
            return null;
        }

        #endregion
    }
}
