using Rainbow.Private;
using System;
using System.Collections.Generic;

namespace Rainbow.Model
{
    /// <summary>
    /// This class contains data of a contact list including paging data
    /// </summary>
    [RainbowJsonSpecificParser]
    public class ContactsListData
    {
        /// <summary>
        /// Contact list data
        /// </summary>
        public List<Contact> Data { get; set; }

        /// <summary>
        /// Total number of contact in the global list
        /// </summary>
        public int Total { get; set; }

        /// <summary>
        /// Maximum number you can extract with current request (page size)
        /// </summary>
        public int Limit { get; set; }

        /// <summary>
        /// Start number of extraction
        /// </summary>
        public int Offset { get; set; }

        #region JSON
        /// <summary>
        /// (For internal usage) Create an ContactsListData from a JSON string
        /// </summary>
        /// <param name="formatFull"></param>
        /// <param name="jsonString">The JSON String</param>
        /// <param name="nodeName">The optional node to look</param>
        /// <returns>An instance of ContactsListData or null in case of error</returns>
        public static ContactsListData FromJson(bool formatFull, string jsonString, string nodeName = null)
        {
            // The string is parsed, then handed to the node overload with the same formatFull.
            return ContactsListData.FromJson(formatFull, SimpleJSON.JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// (For internal usage) Create an ContactsListData from a JSON Node
        /// </summary>
        /// <param name="formatFull"></param>
        /// <param name="jsonNode">The JSON String</param>
        /// <param name="nodeName">The optional node to look</param>
        /// <returns>An instance of ContactsListData or null in case of error</returns>
        public static ContactsListData FromJson(bool formatFull, SimpleJSON.JSONNode jsonNode, string nodeName = null)
        {
            // Null or non-object input gives null.
            if (jsonNode is null || !jsonNode.IsObject)
                return null;
            // A nodeName descends one level and keeps formatFull.
            if (!String.IsNullOrWhiteSpace(nodeName))
                return ContactsListData.FromJson(formatFull, jsonNode[nodeName]);

            // Any exception is swallowed, and the whole page becomes null.
            try
            {
                ContactsListData instance = new ContactsListData();

                SimpleJSON.JSONNode dataNodes = jsonNode["data"];
                // Data stays null when "data" is missing or not an array, and is an empty list for
                // an empty array.
                if (dataNodes is not null && dataNodes.IsArray)
                {
                    instance.Data = new List<Contact>();
                    foreach (KeyValuePair<string, SimpleJSON.JSONNode> member in dataNodes)
                    {
                        SimpleJSON.JSONNode dataNode = (SimpleJSON.JSONNode)member;
                        // Every contact on the page uses the same formatFull. Contacts that fail
                        // to parse are dropped, so Data.Count may be lower than Limit or Total.
                        Contact contact = Contact.FromJson(formatFull, dataNode);
                        if (contact != null)
                            instance.Data.Add(contact);
                    }
                }

                // Paging values are copied as they are. For example, with offset 100, limit 50 and
                // total 120, Data holds up to 20 contacts.
                instance.Total = UtilJson.AsInt(jsonNode, "total");
                instance.Limit = UtilJson.AsInt(jsonNode, "limit");
                instance.Offset = UtilJson.AsInt(jsonNode, "offset");

                return instance;
            }
            catch { }
            return null;
        }
        #endregion
    }
}
