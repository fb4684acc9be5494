/*
 * Reads a single AlertTemplate from the "data" member of a JSON object; the string form parses
 * text and calls the node form, which returns false for null or non-object input or for an
 * exception during reading.
 */
using System;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    internal class AlertTemplateData
    {
        public AlertTemplate Data { get; set; }

        public static bool TryJsonParse(String jsonString, out AlertTemplateData alertTemplateData)
        {
            return TryJsonParse(JSON.Parse(jsonString), out alertTemplateData);
        }

        public static bool TryJsonParse(JSONNode jsonNode, out AlertTemplateData alertTemplateData)
        {
            alertTemplateData = null;

            if (jsonNode == null || !jsonNode.IsObject)
                return false;

            try
            {
                alertTemplateData = new AlertTemplateData();
                // Returns true even when the template parse fails, in which case Data is null.
                if(AlertTemplate.TryJsonParse(jsonNode["data"], out AlertTemplate Datum))
                    alertTemplateData.Data = Datum;
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
