/*
 * Parses the file server's JSON description of a file, from text or from an already parsed node,
 * into a FileDescriptor. ToString passes the file name through Util.LogDotString before it is
 * written.
 */
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// A file kept on the file server: its id, name, MIME type and size.
    /// </summary>
    public class FileDescriptor
    {
        public string Id { get; set; }

        public string FileName { get; set; }

        public string TypeMIME { get; set; }

        public long Size { get; set; }

        public override string ToString()
        {
            // Every field, the first included, is preceded by the separator, so the text can be
            // appended directly after another log element.
            string separator = Util.LogElementSeparator();
            return $"{separator}Id:[{Id}]{separator}FileName:[{Util.LogDotString(FileName)}]{separator}TypeMIME:[{TypeMIME}]{separator}Size:[{Size}]";
        }

        /// <summary>
        /// Parses the text once and hands the node to the node overload, which does the object and
        /// nodeName checks.
        /// </summary>
        public static FileDescriptor FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static FileDescriptor FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
                return null;
            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName]);
            return new FileDescriptor
            {
                Id = UtilJson.AsString(jsonNode, "id", ""),
                FileName = UtilJson.AsString(jsonNode, "fileName", ""),
                TypeMIME = UtilJson.AsString(jsonNode, "typeMIME", ""),
                Size = UtilJson.AsLong(jsonNode, "size")
            };
        }
    }
}
