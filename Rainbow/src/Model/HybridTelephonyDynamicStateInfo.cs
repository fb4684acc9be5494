/*
 * Carries two telephony flags and renders them as text through the same three-method pattern used
 * by the other model objects.
 */
using System;
using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// Object that contains dynamic state of telephony.
    /// </summary>
    [RainbowJsonAvoidParser]
    public class HybridTelephonyDynamicStateInfo
    {
        /// <summary>
        /// Indicates that this number is dialed on the shared PhoneDevice trunk. Only a non-main device is allowed to receive this.
        /// Used in Hunting group context.
        /// </summary>
        public bool IntoHuntingGroup
        {
            // Unlike the sibling status objects, both flags have public setters and the class has
            // no constructor. A new instance therefore starts with both flags false, and callers
            // may change them directly.
            get; set;
        }

        /// <summary>
        /// Indicates that the mobile’s identity should be blurred when a third party is doing the call.
        /// </summary>
        public bool SecretIdentity
        {
            get; set;
        }

        /// <summary>
        /// Used to present this object in strings
        /// </summary>
        /// <param name="details">contains 'small', 'medium' or 'detailed'</param>
        public string ToString(string details = "medium")
        {
            return ToStringInternal(false, details);
        }

        /// <summary>
        /// Used to present this object in strings
        /// </summary>
        public override string ToString()
        {
            return ToStringInternal(false, "medium");
        }

        /// <summary>
        /// Used to present this object in strings
        /// </summary>
        /// <param name="details">contains 'small', 'medium' or 'detailed'</param>
        public string ToLogString(string details = "medium")
        {
            return ToStringInternal(true, details);
        }

        /// <summary>
        /// For a fresh instance, exactly "small" gives "IntoHuntingGroup:[False] -
        /// SecretIdentity:[False]". Any other detail string puts Util.LogElementSeparator() before
        /// both fields. The same two fields appear at every level.
        /// </summary>
        internal string ToStringInternal(bool asLog, string details)
        {
            string separator, separator2;
            if (details == "small")
            {
                separator = " - ";
                separator2 = "";
            }
            else
            {
                separator = separator2 = Util.LogElementSeparator();
            }
            return $"{separator2}IntoHuntingGroup:[{IntoHuntingGroup}]" +
                   $"{separator}SecretIdentity:[{SecretIdentity}]";
        }
    }

}
