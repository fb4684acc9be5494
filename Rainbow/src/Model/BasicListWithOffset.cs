using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// This class manages a list of users which can be paginated to reduce the volume in a single request.
    /// </summary>
    [Private.RainbowJsonAvoidParser]
    public class BasicListWithOffset
    {
        /// <summary>
        /// The total number of users in the list from the server side.
        /// </summary>
        public int Total { get; set; }

        /// <summary>
        /// The number of users from the list sent in a request from the server side.
        /// </summary>
        public int Limit { get; set; }

        /// <summary>
        /// The offset number (from the begining) of the first users in the list from the server side.
        /// </summary>
        public int Offset { get; set; }

        /// <summary>
        /// Copies the paging counters from a server object. A null or non-object node changes
        /// nothing, and any missing field falls back to 0.
        /// </summary>
        public void SetValues(JSONNode jsonNode)
        {
            if ((jsonNode == null) || (!jsonNode.IsObject)) return;
            Total = UtilJson.AsInt(jsonNode, "total", 0);
            Limit = UtilJson.AsInt(jsonNode, "limit", 0);
            Offset = UtilJson.AsInt(jsonNode, "offset", 0);
        }

        /// <summary>
        /// Fallback for replies that carry no paging fields. When Total is still 0 and items were
        /// parsed, the list is treated as one full page. For example, 5 items give Total 5, Limit 5
        /// and Offset 0. A nonzero Total from the server is never overwritten.
        /// </summary>
        public void SetValues(int nbElements)
        {
            if ((Total == 0) && (nbElements > 0))
            {
                Total = nbElements;
                Limit = nbElements;
                Offset = 0;
            }
        }
    }
}
