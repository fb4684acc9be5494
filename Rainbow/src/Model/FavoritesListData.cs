/*
 * Builds a paged list of favorites from a JSON object. After the inherited SetValues reads the
 * whole node, each "data" array item is parsed by Favorite.FromJson, null results are skipped, and
 * the number kept is passed to SetValues. Exceptions while building give null.
 */
using System.Collections.Generic;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    internal class FavoritesListData : ListWithOffset<Favorite>
    {
        public static new FavoritesListData FromJson(string jsonString, string nodeName = null)
        {
            return FavoritesListData.FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static new FavoritesListData FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject) return null;

            if (!string.IsNullOrWhiteSpace(nodeName))
                return FavoritesListData.FromJson(jsonNode[nodeName]);

            try
            {
                FavoritesListData favoritesListData = new FavoritesListData();
                favoritesListData.SetValues(jsonNode);

                // Data management
                var jsonData = jsonNode["data"];
                // Without a "data" array, the list comes back with only what SetValues took from
                // the node.
                if (jsonData != null && jsonData.IsArray)
                {
                    favoritesListData.Data = new List<Favorite>();
                    foreach (var item in jsonData)
                    {
                        var favorite = Favorite.FromJson(item);
                        if (favorite != null)
                            favoritesListData.Data.Add(favorite);
                    }

                    // Uses the kept count: two valid items out of three array entries pass 2.
                    favoritesListData.SetValues(favoritesListData.Data.Count);
                }

                return favoritesListData;

            }
            catch { }
            return null;
        }
    }
}
