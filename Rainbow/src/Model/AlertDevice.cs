using System;
using System.Collections.Generic;
using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// Model object for a device targeted by alerts, with JSON conversion. Every failure gives null
    /// rather than an exception.
    /// </summary>
    [RainbowJsonNeedSerialization]
    public class AlertDevice
    {
        /// <summary>
        /// Device ID mainly for 'any' devices. Otherwise, there are some none-null empty fields.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        ///  Can contain anything pushed by a machine device. If push by a 'user' device, this is the name of the device at push time.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Push type message SDK, push type mail SDK...
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// User ID of devices linked to an user account
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Company ID of devices linked to an user account
        /// </summary>
        public string CompanyId { get; set; }

        /// <summary>
        /// User jid saved at push time
        /// </summary>
        public string Jid_im { get; set; }

        /// <summary>
        /// User jid resource saved at push time
        /// </summary>
        public string Jid_resource { get; set; }

        /// <summary>
        /// Creation date of the device
        /// </summary>
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// IP Addresses at creation time
        /// </summary>
        public List<string> IpAddresses { get; set; }

        /// <summary>
        /// DomainUsername at creation time
        /// </summary>
        public string DomainUsername { get; set; }

        /// <summary>
        /// Mac addresses (list of strings) at creation time
        /// </summary>
        public List<string> MacAddresses { get; set; }

        /// <summary>
        /// Tags at creation time
        /// </summary>
        public List<string> Tags { get; set; }

        /// <summary>
        /// This stays null unless the "geolocation" node parses to a value.
        /// </summary>
        public Geolocation Geolocation { get; set; }

        #region Conversion Methods

        /// <summary>
        /// Same as FromJson: false (and null) when the node gives no AlertDevice.
        /// </summary>
        public static bool TryJsonParse(JSONNode jsonNode, out AlertDevice alertDevice)
        {
            alertDevice = FromJson(jsonNode);
            return alertDevice != null;
        }

        /// <summary>
        /// Parses the text and delegates to the node overload. A nodeName selects a child object of
        /// the root to read from.
        /// </summary>
        public static AlertDevice FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static AlertDevice FromJson(JSONNode jsonNode, string nodeName = null)
        {
            // A non-object node, such as an array, gives null. That lets list parsing skip bad
            // entries.
            if (jsonNode == null)
                return null;
            if (!jsonNode.IsObject)
                return null;

            // The recursive call passes no nodeName, so only one level of wrapping is removed.
            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName]);

            try
            {
                var obj = new AlertDevice();
                obj.Id = UtilJson.AsString(jsonNode, "id");
                obj.Name = UtilJson.AsString(jsonNode, "name");
                obj.Type = UtilJson.AsString(jsonNode, "type");
                obj.UserId = UtilJson.AsString(jsonNode, "userId");
                obj.CompanyId = UtilJson.AsString(jsonNode, "companyId");
                obj.Jid_im = UtilJson.AsString(jsonNode, "jid_im");
                obj.Jid_resource = UtilJson.AsString(jsonNode, "jid_resource");
                obj.CreationDate = UtilJson.AsDateTime( jsonNode, "creationDate");
                obj.IpAddresses = UtilJson.AsStringList(jsonNode, "ipAddresses");
                obj.DomainUsername = UtilJson.AsString(jsonNode, "domainUsername");
                obj.MacAddresses = UtilJson.AsStringList(jsonNode, "macAddresses");
                obj.Tags = UtilJson.AsStringList(jsonNode, "tags");
                // The lookup is done even when "geolocation" is absent, so Geolocation.FromJson
                // gets whatever the indexer returns for a missing key.
                var geoloc = Geolocation.FromJson(jsonNode["geolocation"]);
                if (geoloc != null)
                    obj.Geolocation = geoloc;

                return obj;
            }
            catch { }
            return null;
        }

        public static string ToJson(AlertDevice alertDevice)
        {
            try
            {
                var jsonNode = ToJsonNode(alertDevice);
                if (jsonNode != null)
                    return jsonNode.ToString();
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Writes every scalar and list field without a condition. Geolocation is added only when
        /// its own conversion gives a node.
        /// </summary>
        public static JSONNode ToJsonNode(AlertDevice alertDevice)
        {
            if (alertDevice == null)
                return null;
            try
            {
                var jsonNode = new JSONObject();
                UtilJson.AddNode(jsonNode, "id", alertDevice.Id);
                UtilJson.AddNode(jsonNode, "name", alertDevice.Name);
                UtilJson.AddNode(jsonNode, "type", alertDevice.Type);
                UtilJson.AddNode(jsonNode, "userId", alertDevice.UserId);
                UtilJson.AddNode(jsonNode, "companyId", alertDevice.CompanyId);
                UtilJson.AddNode(jsonNode, "jid_im", alertDevice.Jid_im);
                UtilJson.AddNode(jsonNode, "jid_resource", alertDevice.Jid_resource);
                UtilJson.AddNode(jsonNode, "creationDate", alertDevice.CreationDate);
                UtilJson.AddNode(jsonNode, "ipAddresses", alertDevice.IpAddresses);
                UtilJson.AddNode(jsonNode, "domainUsername", alertDevice.DomainUsername);
                UtilJson.AddNode(jsonNode, "macAddresses", alertDevice.MacAddresses);
                UtilJson.AddNode(jsonNode, "tags", alertDevice.Tags);
                var geoNode = Geolocation.ToJsonNode(alertDevice.Geolocation);
                if (geoNode != null)
                    UtilJson.AddNode(jsonNode, "geolocation", geoNode);

                return jsonNode;
            }
            catch { }
            return null;
        }
        #endregion
    }

    /// <summary>
    /// A page of alert devices from a list response. The paging fields are read from the root, and
    /// the items from its "data" array.
    /// </summary>
    public class AlertDevicesListData : ListWithOffset<AlertDevice>
    {
        #region Conversion Methods from Json
        public static AlertDevicesListData FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Gives null for a null or non-object node. A nodeName unwraps one child level first.
        /// </summary>
        public static AlertDevicesListData FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null)
                return null;
            if (!jsonNode.IsObject)
                return null;

            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName]);

            try
            {
                var obj = new AlertDevicesListData();
                // The paging values are read from the JSON first. If a "data" array exists, a
                // second call afterwards passes the number of items actually kept.
                obj.SetValues(jsonNode);
                var dataNode = jsonNode["data"];
                // Without a "data" array, Data stays unset and only the JSON paging values apply.
                if (dataNode != null && dataNode.IsArray)
                {
                    obj.Data = new List<AlertDevice>();
                    foreach (var node in dataNode)
                    {
                        var temp = AlertDevice.FromJson(node);
                        if (temp != null)
                            obj.Data.Add(temp);
                    }
                    // This count leaves out entries that failed to parse. For example, 5 array
                    // items with 1 invalid gives 4.
                    obj.SetValues(obj.Data.Count);
                }
                return obj;
            }
            catch { }
            return null;
        }
        #endregion
    }
}
