using Rainbow.Events;
using Rainbow.Private;

namespace Rainbow.Model
{
    /// <summary>
    /// Teams Presence Status type.
    /// </summary>
    [RainbowJsonAvoidParserAttribute]
    public static class TeamsPresenceStatus
    {
        /// <summary>
        /// TV status none.
        /// None is sent when a Teams status is not set (manually or automatically). In this case, the Rainbow presence is sent
        /// </summary>
        public static readonly string NONE = "none";

        /// <summary>
        /// TV status disabled.
        /// Disabled is sent when the user has disabled the synchronization of the presence between Rainbow and Teams. In this case, the Rainbow presence is sent.
        /// </summary>
        public static readonly string DISABLED = "disabled";

        /// <summary>
        /// TV status chat.
        /// </summary>
        public static readonly string CHAT = "chat";

        /// <summary>
        /// TV status dnd.
        /// </summary>
        public static readonly string DND = "dnd";

        /// <summary>
        /// TV status busy.
        /// </summary>
        public static readonly string BUSY = "busy";

        /// <summary>
        /// TV status subscription_error.
        /// This status is sent when the server was not able to subscribe to the Teams user status. In this case, the Rainbow presence is sent.
        /// </summary>
        public static readonly string SUBSCRIPTION_ERROR = "subscription_error";
    }
}
