using Rainbow.SimpleJSON;
using System;

namespace Rainbow.Model
{
    /// <summary>
    /// This class represents the affiliation status to a bubble.
    /// </summary>
    [Private.RainbowJsonAvoidParser]
    public class BubbleAffiliation
    {
        #region Public Properties

        /// <summary>
        /// The bubble
        /// </summary>
        public Bubble Bubble { get; set; }

        /// <summary>
        /// The user has already joined or not the bubble
        /// </summary>
        /// <remarks>
        /// If the user is in the process of joining the bubble (hasJoined = false) more details can be extracted from:
        ///     - userInBubbleStatus: statuses are 'active' (active in bubble, can talk), 'offline' (offline in bubble), 'pending' (not in bubble, invitation to join is sent)
        /// </remarks>
        public bool HasJoined { get; set; }

        /// <summary>
        /// User able to join or not the room
        /// </summary>
        public bool CanRetryToJoinBubble { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// The bubble is stored as given, and ToStringInternal dereferences it, so it must not be
        /// null.
        /// </summary>
        public BubbleAffiliation(Bubble bubble, bool hasJoined, bool canRetryToJoinBubble)
        {
            this.Bubble = bubble;
            HasJoined = hasJoined;
            CanRetryToJoinBubble = canRetryToJoinBubble;
        }
        #endregion Public Methods

        #region Public For Log and override

        /// <summary>
        /// Gives a string containing the values of the current object with the medium level of details.
        /// </summary>
        /// <returns>String containing the current object values</returns>
        public override string ToString()
        {
            return ToStringInternal(false, "medium");
        }

        /// <summary>
        /// Gives a string containing the values of the current object.
        /// </summary>
        /// <param name="details">Define the verbose level of the details</param>
        /// <returns>String containing the current object values</returns>
        public string ToString(string details = "medium")
        {
            return ToStringInternal(false, details);
        }

        public string ToLogString(string details = "medium")
        {
            return ToStringInternal(true, details);
        }

        internal string ToStringInternal(bool asLog, string details)
        {
            string Tab = Util.LogElementSeparator();
            // In "small" mode, HasJoined follows the bubble text after a dash. Other levels put a
            // separator first and also add CanRetryToJoinBubble.
            string stringInfos = Bubble.ToStringInternal(asLog, details, false);
            if (details == "small")
            {
                return stringInfos + " - HasJoined:[" + HasJoined + "]";
            }
            else
            {
                stringInfos = Tab + stringInfos + Tab + "HasJoined:[" + HasJoined + "]" +
                    Tab + "CanRetryToJoinBubble:[" + CanRetryToJoinBubble + "]";
            }

            return stringInfos;
        }
        #endregion Public For Log and override
    }
}
