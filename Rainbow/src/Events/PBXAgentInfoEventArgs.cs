using Rainbow.Model;
using System;
using PbxAgentInfo = Rainbow.Model.HybridPbxAgentInfo;

namespace Rainbow.Events
{
    /// <summary>
    /// Notifies when the PBX agent information is updated
    /// </summary>

    public class PBXAgentInfoEventArgs : EventArgs
    {
        /// <summary>
        /// the pbxagentinfo object
        /// </summary>
        public PbxAgentInfo PbxAgentInfo { get; private set; }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pbxAgentInfo">the new PBX agent information</param>
        public PBXAgentInfoEventArgs(PbxAgentInfo pbxAgentInfo)
        {
            PbxAgentInfo = new PbxAgentInfo(pbxAgentInfo);
        }
    }
}
