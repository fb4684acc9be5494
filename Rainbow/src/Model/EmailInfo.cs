using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// DataMapper class to represent the data associated to an Email address
    /// </summary>
    [RainbowJsonNeedSerialization]
    public class EmailInfo
    {
        public EmailInfo() { }

        /// <summary>
        /// Both values are stored as given, with no checks on format or content.
        /// </summary>
        public EmailInfo(string email, string type)
        {
            this.Email = email;
            this.Type = type;
        }

        public string Email { get; set; }
        public string Type { get; set; }

        /// <summary>
        /// Get the JSON string matching the instance of the current class.
        /// It is mainly used to serialize objects in Rainbow.Berry.
        /// </summary>
        /// <param name="emailInfo">The EmailInfo instance.</param>
        /// <returns>The JSON string or <c>null</c>.
        /// Null value is returned when an exception is raised.</returns>
        public static string ToJson(EmailInfo emailInfo)
        {
            // Turns the node into text. A null input or any exception gives null.
            try
            {
                JSONNode jsonNode = ToJsonNode(emailInfo);
                if (jsonNode != null)
                    return jsonNode.ToString();
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Get a JSON node matching the instance of the current class.
        /// It is mainly used to serialize objects in Rainbow.Berry.
        /// </summary>
        /// <param name="emailInfo">The EmailInfo instance.</param>
        /// <returns>The JSON node or <c>null</c>.
        /// Null value is returned when an exception is raised.</returns>
        public static JSONNode ToJsonNode(EmailInfo emailInfo)
        {
            // A null instance gives a null node, not an empty JSON object.
            if (emailInfo == null)
                return null;
            try
            {
                JSONObject jsonObject = new JSONObject();
                // The key names "email" and "type" must stay the same as in FromJson so that
                // written JSON can be read back.
                UtilJson.AddNode(jsonObject, "email", emailInfo.Email);
                UtilJson.AddNode(jsonObject, "type", emailInfo.Type);
                return jsonObject;
            }
            catch { }
            return null;
        }

        /// Returns an EmailInfo object from its JSON string definition.
        /// <param name="jsonString">JSON string for emailInfo</param>
        /// <returns>EmailInfo instance filled if JSON string is valid.</returns>
        public static EmailInfo FromJson(string jsonString, string nodeName = null)
        {
            // Parses the text and hands off to the node overload, where all the checks are made.
            return EmailInfo.FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// Returns an EmailInfo object from its JSON node definition.
        /// <param name="jsonNode">JSON node for emailInfo</param>
        /// <returns>EmailInfo instance filled if JSON string is valid.</returns>
        public static EmailInfo FromJson(JSONNode jsonNode, string nodeName = null)
        {
            // Input that is not a JSON object gives null.
            if (jsonNode == null || !jsonNode.IsObject) return null;

            // With a node name, the child object of that name is parsed, one level only.
            if (!string.IsNullOrWhiteSpace(nodeName))
                return EmailInfo.FromJson(jsonNode[nodeName]);

            try
            {
                // Absent keys are left to UtilJson.AsString defaults. An exception yields null.
                EmailInfo emailInfo = new EmailInfo
                {
                    Email = UtilJson.AsString(jsonNode, "email"),
                    Type = UtilJson.AsString(jsonNode, "type")
                };
                return emailInfo;
            }
            catch { }
            return null;
        }
    }
}
