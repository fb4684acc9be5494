/*
 * Builds a paged list of directory contacts from a JSON object. The node overload can step into
 * one named child, then hands the whole node to the inherited SetValues. Each "data" array item is
 * converted with DirectoryContact.FromJson, items that come back null are dropped, and the number
 * kept goes to the count overload of SetValues.
 */
using System.Collections.Generic;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// Rainbow.Berry internal class to represent a list od directory contacts.
    /// </summary>
    public class DirectoryContactsListData : ListWithOffset<DirectoryContact>
    {
        public static new DirectoryContactsListData FromJson(string jsonString, string nodeName = null)
        {
            return DirectoryContactsListData.FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static new DirectoryContactsListData FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject) return null;

            if (!string.IsNullOrWhiteSpace(nodeName))
                return DirectoryContactsListData.FromJson(jsonNode[nodeName]);

            try
            {
                DirectoryContactsListData directoryContactsListData = new DirectoryContactsListData();
                directoryContactsListData.SetValues(jsonNode);

                // Data management
                var jsonData = jsonNode["data"];
                // When "data" is absent or not an array, Data is not assigned here and the count
                // overload is not called.
                if (jsonData != null && jsonData.IsArray)
                {
                    directoryContactsListData.Data = new List<DirectoryContact>();
                    foreach (var item in jsonData)
                    {
                        var directoryContact = DirectoryContact.FromJson(item);
                        if (directoryContact != null)
                            directoryContactsListData.Data.Add(directoryContact);
                    }

                    // The count is of parsed contacts, not of array entries: an array of three
                    // items where one is a string gives 2.
                    directoryContactsListData.SetValues(directoryContactsListData.Data.Count);
                }

                return directoryContactsListData;

            }
            catch { }
            return null;
        }
    }
}
