/*
 * AlertsListData parses a paged alert list response. It reads paging values from the outer object,
 * then runs each element of "data" through Alert.FromJson, which also builds every alert's
 * History. Null, non-object or failing input gives null.
 */
using System;
using System.Collections.Generic;
using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    public class AlertsListData : ListWithOffset<Alert>
    {
        #region Conversion Methods from Json
        public static AlertsListData FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static AlertsListData FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null)
                return null;
            if (!jsonNode.IsObject)
                return null;

            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName]);

            try
            {
                var obj = new AlertsListData();
                obj.SetValues(jsonNode);
                var dataNode = jsonNode["data"];
                if (dataNode != null && dataNode.IsArray)
                {
                    obj.Data = new List<Alert>();
                    foreach (var node in dataNode)
                    {
                        var temp = Alert.FromJson(node);
                        if (temp != null)
                            obj.Data.Add(temp);
                    }
                    // The count passed is the number of alerts kept. Elements that are not objects
                    // or fail to parse are dropped, so it can be below the array length.
                    obj.SetValues(obj.Data.Count);
                }
                return obj;
            }
            catch { }
            return null;
        }
        #endregion
    }

}
