using Rainbow.SimpleJSON;
using System;

namespace Rainbow.Model
{
    /// <summary>
    /// This class represents a Webinar profile.
    /// </summary>
    public class Webinar
    {
        /// <summary>
        /// Parse JSON from JSON formatted string to build a new Webinar object.
        /// </summary>
        /// <param name="jsonString">JSON to parse, as a string</param>
        /// <param name="nodeName">If provided, specify the specific node to analyse</param>
        /// <returns>A new Webinar object build based on given JSON, as a string, or <see langword="null" /> if parsing failed.</returns>
        public static Webinar FromJson(string jsonString, string nodeName = null)
        {
            // Same rule as the node overload: anything but a JSON object gives null.
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Parse JSON from <see cref="JSONNode"/> to build a new Webinar object.
        /// </summary>
        /// <param name="jsonNode">JSON to parse, as a <see cref="JSONNode"/></param>
        /// <param name="nodeName">If provided, specify the specific node to analyse</param>
        /// <returns>A new Webinar object build based on given JSON, as a <see cref="JSONNode"/>, or <see langword="null" /> if parsing failed.</returns>
        public static Webinar FromJson(JSONNode jsonNode, string nodeName = null)
        {
            // A null or non-object node gives null, so callers cannot get a Webinar with all
            // fields empty from a bad payload.
            if (jsonNode == null || !jsonNode.IsObject)
            {
                return null;
            }
            // The child node is parsed with no further node name, so only one level of nesting is
            // followed.
            if (!string.IsNullOrWhiteSpace(nodeName))
            {
                return FromJson(jsonNode[nodeName]);
            }

            // An exception while reading the fields ends in the null return below.
            try
            {
                // Missing ids become empty strings, never null.
                return new Webinar
                {
                    // Parse Id
                    Id = UtilJson.AsString(jsonNode, "id", ""),

                    // Parse CompanyId
                    CompanyId = UtilJson.AsString(jsonNode, "companyId", ""),

                    // Parse Webinar profile
                    ProfileId = UtilJson.AsString(jsonNode, "profileId", ""),
                };
            }
            catch
            {
                // Nothing to do
            }
            // Reached only when building the object threw.
            return null;
        }

        #region Accessors

        /// <summary>
        /// Retrieves the unique Id that identifies the Webinar (see <see cref="WebinarsService.GetWebinarInformation(Action{Webinar})"/>)
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Retrieves the company Id of the webinar
        /// </summary>
        public string CompanyId { get; set; }

        /// <summary>
        /// Retrieves the webinar profile Id
        /// </summary>
        public string ProfileId { get; set; }

        #endregion Accessors
    }
}
