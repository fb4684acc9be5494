/*
 * Builds a paged list of features from a JSON object. The node overload can unwrap one named
 * child, gives the node to the inherited SetValues, and parses each "data" item with
 * Feature.FromJson, skipping null results. It then calls SetValues with the number of features
 * kept, and exceptions while building give null.
 */
using System.Collections.Generic;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    internal class FeaturesListData : ListWithOffset<Feature>
    {
        public static new FeaturesListData FromJson(string jsonString, string nodeName = null)
        {
            return FeaturesListData.FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static new FeaturesListData FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject) return null;

            if (!string.IsNullOrWhiteSpace(nodeName))
                return FeaturesListData.FromJson(jsonNode[nodeName]);

            try
            {
                FeaturesListData featuresListData = new FeaturesListData();
                featuresListData.SetValues(jsonNode);

                // Data management
                var jsonData = jsonNode["data"];
                if (jsonData != null && jsonData.IsArray)
                {
                    featuresListData.Data = new List<Feature>();
                    foreach (var item in jsonData)
                    {
                        var feature = Feature.FromJson(item);
                        if (feature != null)
                            featuresListData.Data.Add(feature);
                    }

                    // Counts parsed features, so a "data" array with one non-object entry among
                    // four passes 3.
                    featuresListData.SetValues(featuresListData.Data.Count);
                }

                return featuresListData;
            }
            catch { }
            return null;
        }
    }
}
