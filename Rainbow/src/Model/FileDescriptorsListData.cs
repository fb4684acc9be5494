/*
 * Builds a paged list of file descriptors from JSON. The string overload parses the text and hands
 * the result to the node overload. That overload first passes the whole object to the inherited
 * SetValues. It then converts each element of the "data" array through FileDescriptor.FromJson and
 * keeps only the ones that come back non-null. Any exception during the build returns null rather
 * than a partly filled list.
 */
#nullable enable
using System.Collections.Generic;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    internal class FileDescriptorsListData : ListWithOffset<FileDescriptor>
    {
        public static FileDescriptorsListData? FromJson(string jsonString, string? nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static FileDescriptorsListData? FromJson(JSONNode? jsonNode, string? nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
                return null;

            // A non-blank name recurses once with that child and a null name, so only one level is
            // descended; a child that is not an object yields null.
            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName], null);

            try
            {
                var listData = new FileDescriptorsListData();
                listData.SetValues(jsonNode);

                var jsonData = jsonNode["data"];
                if (jsonData != null && jsonData.IsArray)
                {
                    listData.Data = new List<FileDescriptor>();
                    foreach (var childNode in jsonData)
                    {
                        var fileDescriptor = FileDescriptor.FromJson(childNode, null);
                        if (fileDescriptor != null)
                            listData.Data.Add(fileDescriptor);
                    }

                    // Runs only when "data" is an array and receives the number of converted
                    // descriptors; for example, 5 elements with 2 failing give 3.
                    listData.SetValues(listData.Data.Count);
                }

                return listData;
            }
            catch { }

            return null;
        }
    }
}
