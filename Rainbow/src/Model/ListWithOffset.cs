using Rainbow.Private;
using System.Collections.Generic;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// This class represents a sub list of a list.
    /// It is retrieved as the result of a service reading a list overs the network because sometime a complete list cannot be loaded in one time (due to size or performance).
    /// Scrolling a list may use the SearshResult to perform request step by step.
    /// The list can be totally loaded when the <see cref="BasicListWithOffset.Data"/> length matched <see cref="BasicListWithOffset.Limit"/>
    /// </summary>
    [RainbowJsonAvoidParser]
    public class ListWithOffset<T> : BasicListWithOffset
    {
        /// <summary>
        /// List of queried objects (see <see cref="BasicListWithOffset.Limit"/>)
        /// </summary>
        public List<T> Data { get; set; }
    }
}
