using Rainbow.Private;
using static Rainbow.Util;
using System;
using System.Collections.Generic;

namespace Rainbow.Model
{
    /// <summary>
    /// This class defined result object for getTeamsPresenceState API callback
    /// </summary>
    [RainbowJsonAvoidParserAttribute]
    public class TeamsPresenceStatesResult
    {
        /// <summary>
        /// Array of TeamsPresenceState for requested user's rainbow contact.
        /// </summary>
        public Dictionary<string, TeamsPresenceState> TeamsPresenceStates;
    }
}
