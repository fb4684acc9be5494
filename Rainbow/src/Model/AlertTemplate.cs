/*
 * Holds one alert template as seventeen string fields and maps it to and from a flat JSON object
 * with one key per field. The constructor presets seven of them (Type through Certainty). FromJson
 * then assigns every field from the node, so those presets only remain on instances built directly
 * with new(). The string FromJson parses text and hands off to the node FromJson, which
 * TryJsonParse also wraps. ToJson renders whatever ToJsonNode builds, and both directions use the
 * same key for each field.
 */
#nullable enable

using Rainbow;
using Rainbow.SimpleJSON;
using System;

namespace Rainbow.Model
{
    /// <summary>
    /// Alert template. 
    /// </summary>
    [Private.RainbowJsonNeedSerialization()]
    public class AlertTemplate
	{
		#region Public properties

		/// <summary>
		/// Id, Name and CompanyId get no value from the constructor, so they stay null until
		/// FromJson or a caller sets them.
		/// </summary>
		public string Id { get; set; }
        public string Name { get; set; }
        public string CompanyId { get; set; }

        public string Event { get; set; }
        public string Description { get; set; }
        public string MimeType { get; set; }
        public string SenderName { get; set; }
        public string Headline { get; set; }
        public string Instruction { get; set; }
        public string Contact { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public string Scope { get; set; }

        public string Category { get; set; }

        public string Urgency { get; set; }


        public string Severity { get; set; }

        public string Certainty { get; set; }


        #endregion Public properties

        #region Constructors

        /// <summary>
        /// This constructor also runs before the object initializer in FromJson, so there each
        /// preset is replaced by whatever UtilJson.AsString yields for its key, even when that key
        /// is missing.
        /// </summary>
        public AlertTemplate()
        {
            // Default values
            Type= "cap";
            Status = "Actual";
            Scope = "Public";
            Category = "Safety";
            Urgency = "Immediate";
            Severity = "Severe";
            Certainty = "Observed";
        }
        #endregion Constructors

        #region Json processing

        /// <summary>
        /// Same as FromJson: false (and null) when the node gives no AlertTemplate.
        /// </summary>
        public static bool TryJsonParse(JSONNode jsonNode, out AlertTemplate alertTemplate)
        {
            // No nodeName is passed, so the fields are read from jsonNode itself rather than from
            // a child of it.
            alertTemplate = FromJson(jsonNode);
            return alertTemplate != null;
        }

        /// <summary>
        /// Deserialize a JSON string
        /// </summary>
        /// <param name="jsonString"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static AlertTemplate? FromJson(string jsonString, string? nodeName = null)
        {
            // JSON.Parse runs outside any try in this class, so whatever it throws reaches the
            // caller; nodeName is passed on unchanged.
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Deserialize a JSON string
        /// </summary>
        /// <param name="jsonNode"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public static AlertTemplate? FromJson(JSONNode? jsonNode, string? nodeName = null)
        {
            // Null and non-object nodes (arrays, strings, numbers) are rejected before nodeName is
            // looked at, so a child name cannot be used to reach into an array.
            if (jsonNode == null || jsonNode.IsObject == false)
                return null;

            // A non-blank nodeName descends exactly one level and recurses with null, so
            // {"template":{...}} with nodeName "template" parses the inner object; that child must
            // itself be an object or the result is null.
            if (!String.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName], null);

            // Any exception while reading the fields is swallowed and turns into a null result
            // rather than a partly filled template.
            try
            {
                AlertTemplate alertTemplateTmp = new()
                {
                    Id = UtilJson.AsString(jsonNode, "id"),
                    Name = UtilJson.AsString(jsonNode, "name"),
                    CompanyId = UtilJson.AsString(jsonNode, "companyId"),

                    Event = UtilJson.AsString(jsonNode, "event"),
                    Description = UtilJson.AsString(jsonNode, "description"),
                    MimeType = UtilJson.AsString(jsonNode, "mimeType"),
                    SenderName = UtilJson.AsString(jsonNode, "senderName"),
                    Headline = UtilJson.AsString(jsonNode, "headline"),
                    Instruction = UtilJson.AsString(jsonNode, "instruction"),
                    Contact = UtilJson.AsString(jsonNode, "contact"),
                    Type = UtilJson.AsString(jsonNode, "type"),
                    Status = UtilJson.AsString(jsonNode, "status"),
                    Scope = UtilJson.AsString(jsonNode, "scope"),
                    Category = UtilJson.AsString(jsonNode, "category"

                    ),
                    Urgency = UtilJson.AsString(jsonNode, "urgency"),
                    Severity = UtilJson.AsString(jsonNode, "severity"),
                    Certainty = UtilJson.AsString(jsonNode, "certainty")
                };

                return alertTemplateTmp;
            }
            catch
            {
                // Nothing to do - Return null
            }

            return null;
        }

        /// <summary>
        /// Serialize an alert template as a JSON string 
        /// </summary>
        /// <param name="alertTemplate"></param>
        /// <returns></returns>
        public static string? ToJson(AlertTemplate? alertTemplate)
        {
            // This second catch means a failure while rendering the node to text also gives null
            // instead of an exception.
            try
            {
                // A null template yields a null node here and therefore a null string.
                JSONNode? jsonNode = ToJsonNode(alertTemplate);
                if (jsonNode != null)
                    return jsonNode.ToString();
            }
            catch
            {
                // Nothing to do
            }
            return null;
        }

        /// <summary>
        /// Serialize an alert template as a JSONNode 
        /// </summary>
        /// <param name="alertTemplateTmp"></param>
        /// <returns></returns>
        public static JSONNode? ToJsonNode(AlertTemplate? alertTemplateTmp)
        {
            // Null input gives null output, so ToJson(null) also returns null.
            if (alertTemplateTmp == null)
                return null;
            
            try
            {
                JSONObject jsonNode = new();

                // Every key written here is the one FromJson reads for the same field; renaming a
                // key on one side only breaks the round trip for that field.
                UtilJson.AddNode(jsonNode, "id", alertTemplateTmp.Id);
                UtilJson.AddNode(jsonNode, "name", alertTemplateTmp.Name);
                UtilJson.AddNode(jsonNode, "companyId", alertTemplateTmp.CompanyId);

                UtilJson.AddNode(jsonNode, "event", alertTemplateTmp.Event);
                UtilJson.AddNode(jsonNode, "description", alertTemplateTmp.Description);
                UtilJson.AddNode(jsonNode, "mimeType", alertTemplateTmp.MimeType);
                UtilJson.AddNode(jsonNode, "senderName", alertTemplateTmp.SenderName);
                UtilJson.AddNode(jsonNode, "headline", alertTemplateTmp.Headline);
                UtilJson.AddNode(jsonNode, "instruction", alertTemplateTmp.Instruction);
                UtilJson.AddNode(jsonNode, "contact", alertTemplateTmp.Contact);
                UtilJson.AddNode(jsonNode, "type", alertTemplateTmp.Type);
                UtilJson.AddNode(jsonNode, "status", alertTemplateTmp.Status);
                UtilJson.AddNode(jsonNode, "scope", alertTemplateTmp.Scope);
                UtilJson.AddNode(jsonNode, "category", alertTemplateTmp.Category);
                UtilJson.AddNode(jsonNode, "urgency", alertTemplateTmp.Urgency);
                UtilJson.AddNode(jsonNode, "severity", alertTemplateTmp.Severity);
                UtilJson.AddNode(jsonNode, "certainty", alertTemplateTmp.Certainty);

                return jsonNode;
            }
            catch
            {
                // Nothing to do
            }
            return null;
        }

        #endregion Json processing
    }
}
