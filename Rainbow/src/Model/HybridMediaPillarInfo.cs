/*
 * Holds a hybrid user's media-pillar data: a Rainbow phone number, a remote extension, a prefix
 * and a JID. The setters are internal, so outside code only reads them. Construction goes through
 * Clear, which starts every field as an empty string. ToString and ToLogString share
 * ToStringInternal.
 */
#nullable enable
using Rainbow.Private;

namespace Rainbow.Model
{
    /// <summary>
    /// Describes hybrid user media pillar
    /// </summary>
    [RainbowJsonAvoidParser]
    public class HybridMediaPillarInfo
    {
        /// <summary>
        /// Define Rainbow phone number
        /// </summary>
        public string? RainbowPhoneNumber { get; internal set; }
        /// <summary>
        /// Define remote extension
        /// </summary>
        public string? RemoteExtension { get; internal set; }
        /// <summary>
        /// Define prefix
        /// </summary>
        public string? Prefix { get; internal set; }
        /// <summary>
        /// Define user jid
        /// </summary>
        public string? Jid { get; internal set; }

        public string ToString(string details = "medium")
        {
            return ToStringInternal(false, details);
        }

        /// <summary>
        /// ToString() override
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return ToStringInternal(false, "medium");
        }

        public string ToLogString(string details = "medium")
        {

            return ToStringInternal(true, details);
        }

        /// <summary>
        /// The asLog flag is accepted but not passed to any helper here, so ToString and
        /// ToLogString produce the same text.
        /// </summary>
        internal string ToStringInternal(bool asLog, string details)
        {
            string column;
            string line;

            // "small" joins fields with " - " and no leading text; any other value puts the log
            // separator before the first field and between fields.
            if (details == "small")
            {
                column = " - ";
                line = "";
            }
            else
                line = column = Util.LogElementSeparator();

            // Fields print in the order Jid, Prefix, RainbowPhoneNumber, RemoteExtension, each one
            // in brackets.
            return $"{line}Jid:[{Jid}]{column}Prefix:[{Prefix}]{column}RainbowPhoneNumber:[{RainbowPhoneNumber}]{column}RemoteExtension:[{RemoteExtension}]";
        }

        public void Clear()
        {
            // The chained assignment sets all four properties to the same empty string.
            Prefix = RemoteExtension = RainbowPhoneNumber = Jid = "";
        }

        public HybridMediaPillarInfo()
        {
            // Running Clear here means that a new instance prints "[]" for every field instead of
            // holding nulls.
            Clear();
        }
    }
}
