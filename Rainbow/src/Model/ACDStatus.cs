using Rainbow.Private;

namespace Rainbow.Model
{
    /// <summary>
    /// This class defines the model object to store the ACD Status.
    /// </summary>
    [RainbowJsonAvoidParser]
    public class ACDStatus
    {
        /// <summary>
        /// The agent state. AGENT_LOGGED_OUT, AGENT_READY, AGENT_NOT_READY or AGENT_WORKING.
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// The current agent id.
        /// </summary>
        public string AgentId { get; set; }

        /// <summary>
        /// The current agent group id.
        /// </summary>
        public string CurrentGroupId { get; set; }

        /// <summary>
        /// The agent password presence when creating an agent. If exists, it confirms that the account have been cretaed with a password, false otherwise.
        /// </summary>
        public bool PasswordPresence { get; set; }
    }
}
