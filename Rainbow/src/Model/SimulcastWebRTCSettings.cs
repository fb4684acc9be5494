/*
 * Maps a JSON object with low, medium and high integer entries onto a SimulcastWebRTCSettings. The
 * string overload parses the text first. The node overload rejects any node that isn't an object
 * and returns null on any exception.
 */
using System;

using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    public class SimulcastWebRTCSettings
    {
        public static SimulcastWebRTCSettings FromJson(string jsonString, string nodeName = null)
        {
            return SimulcastWebRTCSettings.FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static SimulcastWebRTCSettings FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || jsonNode.IsObject == false)
            {
                return null;
            }
            if (!String.IsNullOrWhiteSpace(nodeName))
            {
                // With a nodeName, the named child is read instead, and only that one level is
                // followed because the recursion omits the name.
                return SimulcastWebRTCSettings.FromJson(jsonNode[nodeName]);
            }

            try
            {
                SimulcastWebRTCSettings result = new SimulcastWebRTCSettings
                {
                    Low = UtilJson.AsInt(jsonNode, "low"),
                    Medium = UtilJson.AsInt(jsonNode, "medium"),
                    High = UtilJson.AsInt(jsonNode, "high")
                };

                return result;
            }
            catch
            {
            }
            return null;
        }

        #region Public properties

        public int Low { get; set; }
        public int Medium { get; set; }
        public int High { get; set; }

        #endregion Public properties
    }
}
