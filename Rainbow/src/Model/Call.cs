using Rainbow.Enums;

namespace Rainbow.Model
{
    /// <summary>
    /// A call: its id, its status, and whether the current user made it.
    /// </summary>
    public class Call
    {
        public string Id { get; set; }

        public CallStatus CallStatus { get; set; } = CallStatus.UNKNOWN;

        public bool IsInitiator { get; set; }

        /// <summary>
        /// A call of the PBX (telephony) with its id.
        /// </summary>
        public static Call PbxCall(string callId) => new Call { Id = callId };

        /// <summary>
        /// A copy of the call; null for null.
        /// </summary>
        public static Call FromCall(Call call) => call == null ? null : new Call { Id = call.Id, CallStatus = call.CallStatus, IsInitiator = call.IsInitiator };

        public override string ToString() => $"Id:[{Id}] - CallStatus:[{CallStatus}] - IsInitiator:[{IsInitiator}]";
    }
}
