/*
 * Reads thumbnail details from a JSON object: an availableThumbnail flag, a wantThumbnailDate, a
 * size as a long, an md5sum string and a typeMIME string. The string overload parses and
 * delegates. The node overload returns null for a node that isn't an object, or when any read
 * throws, so callers get either a fully read object or null.
 */
using System;

using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// Thumbnail include in the sharing (if available)
    /// </summary>
    public class Thumbnail
    {
        public static Thumbnail FromJson(string jsonString, string nodeName = null)
        {
            return Thumbnail.FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static Thumbnail FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || jsonNode.IsObject == false)
            {
                return null;
            }
            if (!String.IsNullOrWhiteSpace(nodeName))
            {
                // A non-blank nodeName selects that child and recurses with no name, so nesting
                // stops at one level.
                return Thumbnail.FromJson(jsonNode[nodeName]);
            }

            try
            {
                Thumbnail result = new Thumbnail
                {
                    AvailableThumbnail    = UtilJson.AsBoolean(jsonNode, "availableThumbnail"),
                    WantThumbnailDate    = UtilJson.AsDateTime(jsonNode, "wantThumbnailDate"),
                    Size = UtilJson.AsLong(jsonNode, "size"),
                    Md5sum = UtilJson.AsString(jsonNode, "md5sum"),
                    TypeMIME = UtilJson.AsString(jsonNode, "typeMIME")
                };

                return result;
            }
            catch
            {
            }
            return null;
        }

        #region Public properties

        public bool AvailableThumbnail { get; set; }
        public DateTime WantThumbnailDate { get; set; }
        /// <summary>
        /// Read with AsLong, so a size beyond the int range, such as 3,000,000,000, still fits.
        /// </summary>
        public long Size { get; set; }
        public string Md5sum { get; set; }
        public string TypeMIME { get; set; }

        #endregion Public properties
    }
}
