/*
 * Turns a JSON object holding a maxValue and a currentValue into a QuotaConsumption, read either
 * from raw text or from an already parsed node. The string overload parses the text and hands it
 * to the node overload, which does every check and returns null instead of throwing.
 */
using System;

using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    public class QuotaConsumption
    {
        public static QuotaConsumption FromJson(string jsonString, string nodeName = null)
        {
            return QuotaConsumption.FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static QuotaConsumption FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || jsonNode.IsObject == false)
            {
                return null;
            }
            if (!String.IsNullOrWhiteSpace(nodeName))
            {
                // A non-blank nodeName selects that child and recurses with no name, so only one
                // level of nesting is followed.
                return QuotaConsumption.FromJson(jsonNode[nodeName]);
            }

            // An exception from either read is swallowed, and the method then ends in the null
            // below.
            try
            {
                QuotaConsumption result = new QuotaConsumption
                {
                    MaxValue = UtilJson.AsLong(jsonNode, "maxValue"),
                    CurrentValue = UtilJson.AsLong(jsonNode, "currentValue")
                };

                return result;
            }
            catch
            {
            }
            return null;
        }

        #region Public properties

        public long MaxValue { get; set; }
        public long CurrentValue { get; set; }

        #endregion Public properties
    }
}
