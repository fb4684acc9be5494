/*
 * Reads a TURN configuration from a JSON object: a ttl, a configuration date and a "data" array
 * whose elements become TurnServer objects. Unlike the paged list types, it has its own Data
 * property and makes no SetValues calls. DataCenterList then derives the distinct data-center
 * values from Data on first use and keeps them in m_dataCenterList.
 */
using System;
using System.Collections.Generic;

using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    public class TurnServersConfiguration
    {
        public static TurnServersConfiguration FromJson(string jsonString, string nodeName = null)
        {
            return TurnServersConfiguration.FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static TurnServersConfiguration FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || jsonNode.IsObject == false)
            {
                return null;
            }
            if (!String.IsNullOrWhiteSpace(nodeName))
            {
                // A non-blank nodeName selects that child and recurses with no name, so only one
                // level is followed.
                return TurnServersConfiguration.FromJson(jsonNode[nodeName]);
            }

            try
            {
                TurnServersConfiguration result = new TurnServersConfiguration();
                result.Ttl = UtilJson.AsInt(jsonNode, "ttl");
                result.ConfigurationDate = UtilJson.AsDateTime(jsonNode, "configurationDate");

                JSONNode dataNode = jsonNode["data"];
                // Data stays null when "data" is missing or not an array. Elements that
                // TurnServer.FromJson rejects are skipped.
                if (dataNode != null && dataNode.IsArray)
                {
                    result.Data = new List<TurnServer>();
                    foreach (KeyValuePair<string, JSONNode> kvp in dataNode)
                    {
                        TurnServer component = TurnServer.FromJson((JSONNode)kvp);
                        if (component != null)
                        {
                            result.Data.Add(component);
                        }
                    }
                }
                return result;
            }
            catch
            {
            }
            return null;
        }

        #region Public properties

        public int Ttl { get; set; }
        public DateTime ConfigurationDate { get; set; }
        public List<TurnServer> Data { get; set; }

        public List<string> DataCenterList { 
            get {
                // Once the cache holds any entry, it is returned as is, so later changes to Data
                // are not reflected. If Data is null or empty, the empty cache is returned and the
                // computation is tried again on the next get.
                if (m_dataCenterList.Count > 0) {
                    return m_dataCenterList;
                }
                else if (Data?.Count > 0) { // if not already calculated and there are some data, calculate the list of DC
                    foreach (TurnServer ts in Data) {
                        // Blank Dc values are skipped and each value is kept once, in first-seen
                        // order: Dc values "a", "b", "a", "" give ["a", "b"].
                        if (!string.IsNullOrEmpty(ts.Dc) && !m_dataCenterList.Contains(ts.Dc)) {
                            m_dataCenterList.Add(ts.Dc);
                        }
                    }
                }
                return m_dataCenterList;
            } 
        }

        #endregion Public properties

        #region private fields
        /// <summary>
        /// DataCenterList returns this list itself, so a caller holding that list shares it with
        /// this object.
        /// </summary>
        private List<string>    m_dataCenterList = new List<string>();
        #endregion

    }
}
