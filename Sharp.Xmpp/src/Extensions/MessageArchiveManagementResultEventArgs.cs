using System;

namespace Sharp.Xmpp.Extensions
{
    /// <summary>
    /// The end of an archive query (XEP-0313): its id, outcome, the number of messages, the first
    /// and last archive ids of the page, and whether the archive has no more to give.
    /// </summary>
    public class MessageArchiveManagementResultEventArgs : EventArgs
    {
        public string QueryId { get; }
        public MamResult Result { get; }
        public int Count { get; }
        public string First { get; }
        public string Last { get; }
        public bool Complete { get; }

        public MessageArchiveManagementResultEventArgs(string queryId, MamResult result, int count, string first, string last, bool complete)
        {
            QueryId = queryId;
            Result = result;
            Count = count;
            First = first;
            Last = last;
            Complete = complete;
        }
    }
}
