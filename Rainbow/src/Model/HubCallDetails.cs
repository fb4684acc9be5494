/*
 * Declares private sequence-number, cause, leg-id and device-id fields, which the empty
 * constructor leaves at their default values.
 */
#nullable enable
using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    internal class HubCallDetails
    {
        private int seqNum;

        private string? cause;

        private string? legId;
        private string? deviceId;

        public HubCallDetails()
        {
        }
    }
}
