/*
 * Reads two integer bandwidth settings, maxBandwidth and cellularBandwidth, from a JSON object
 * into a SharingWebRTCSettings. The first overload parses text and hands it to the node overload.
 * The node overload returns null for a node that isn't an object, or when reading throws.
 */
using System;

using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    public class SharingWebRTCSettings
    {
        public static SharingWebRTCSettings FromJson(string jsonString, string nodeName = null)
        {
            return SharingWebRTCSettings.FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static SharingWebRTCSettings FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || jsonNode.IsObject == false)
            {
                return null;
            }
            if (!String.IsNullOrWhiteSpace(nodeName))
            {
                // A non-blank nodeName moves down to that child once; the recursive call passes no
                // name.
                return SharingWebRTCSettings.FromJson(jsonNode[nodeName]);
            }

            try
            {
                SharingWebRTCSettings result = new SharingWebRTCSettings
                {
                    MaxBandwidth = UtilJson.AsInt(jsonNode, "maxBandwidth"),
                    CellularBandwidth = UtilJson.AsInt(jsonNode, "cellularBandwidth")
                };

                return result;
            }
            catch
            {
            }
            return null;
        }

        #region Public properties

        public int MaxBandwidth { get; set; }
        public int CellularBandwidth { get; set; }

        #endregion Public properties
    }
}
