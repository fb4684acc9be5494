namespace Sharp.Xmpp.Im
{
    /// <summary>
    /// An item of the roster, as a roster push gives it.
    /// </summary>
    public class RosterItem
    {
        public Jid Jid { get; }
        public SubscriptionState SubscriptionState { get; }

        /// <summary>
        /// True while our subscription request waits for the contact's approval.
        /// </summary>
        public bool Pending { get; }

        public RosterItem(Jid jid, SubscriptionState subscriptionState, bool pending)
        {
            Jid = jid;
            SubscriptionState = subscriptionState;
            Pending = pending;
        }
    }
}
