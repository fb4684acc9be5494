using System;
using Rainbow.Enums;
using Rainbow.Private;

namespace Rainbow.Model
{
    /// <summary> Provides the definition of a call Log Attachment received through the im.<see cref="Im"/>service. This object is filled when the Im service receive an message containing a callLogAttachment.
    /// </summary>
    [RainbowJsonAvoidParser]
    public class CallLogAttachment
    {
        /// <summary>  The caller contact.  </summary>
        public Contact CallerContact { get; set; }

        /// <summary>  The callee contact.  </summary>
        public Contact CalleeContact { get; set; }

        /// <summary>  The caller jid.  </summary>
        internal string CallerJid { get; set; }

        /// <summary>  The callee jid.  </summary>
        internal string CalleeJid { get; set; }

        /// <summary> Gets/Sets the final state of the call. </summary>
        public CallLogState State { get; set; }

        /// <summary> Gets/Sets the type of the call. </summary>
        public CallType Type { get; set; }

        /// <summary> Gets/Sets the duration. </summary>
        public int Duration { get; set; }

        /// <summary>  Gets the information in a string format.  </summary>
        /// <param name="details">The details</param>
        /// <returns>the String corresponding to the call Log</returns>
        public string ToString(string details = "medium")
        {
            return ToStringInternal(false, details);
        }

        /// <summary>
        ///  Gets the information in a string format
        /// </summary>
        /// <returns>The string representing the object </returns>
        public override string ToString()
        {
            return ToStringInternal(false, "medium");
        }

        /// <summary>
        ///  Gets the information on a string format
        /// </summary>
        /// <param name="details">The detaillog params</param>
        /// <returns>the String corresponding to the call Log</returns>
        public string ToLogString(string details = "medium")
        {
            return ToStringInternal(true, details);
        }

        internal string ToStringInternal(bool asLog, string details)
        {
            string result;
            // Only "small" gives the one-line form; every other value, "medium" included, takes
            // the multi-line branch with Type and Duration.
            if (details == "small")
            {
                // Both CallerContact and CalleeContact and their Peer must be non-null here, since
                // there is no null check before the dereference.
                result = $"Caller:[{CallerContact.Peer.ToStringInternal(asLog, details)}] - Callee:[{CalleeContact.Peer.ToStringInternal(asLog, details)}] - State:[{State}]";
            }
            else
            {
                string separator = Util.LogElementSeparator();
                // Each nested peer text is tab-indented line by line so it reads as a child block
                // under its Caller or Callee label.
                string caller = Util.AddTabOnEachLogLine(CallerContact.Peer.ToStringInternal(asLog, details));
                string callee = Util.AddTabOnEachLogLine(CalleeContact.Peer.ToStringInternal(asLog, details));
                result = $"{separator}Caller:{caller}{separator}Callee:{callee}{separator}State:[{State}]{separator}Type:[{Type}]{separator}Duration:[{Duration}]";
            }
            return result;
        }
    }
}
