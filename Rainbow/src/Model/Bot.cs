using System;
using System.Collections.Generic;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// This class represents a Bot.
    /// </summary>
    [Private.RainbowJsonSpecificParser]
    public class Bot
    {
        #region Public Properties

        /// <summary>
        /// Peer information from the bot
        /// </summary>
        public Peer Peer { get; set; }

        /// <summary>
        /// The avatar identifier
        /// </summary>
        public string AvatarId { get; set; }

        /// <summary>
        /// The list of capabilities
        /// </summary>
        /// <remarks>
        /// Can contain: 'rainbow.apps.calls' (set call forwarding preferences), 'rainbow.im' (send message), 'rainbow.calls' (make calls)
        /// </remarks>
        public List<string> Capabilities { get; set; }

        /// <summary>
        /// Last date of avatar update.
        /// </summary>
        public DateTime LastAvatarUpdateDate { get; set; }

        /// <summary>
        /// Identifier of the user who created the bot.
        /// </summary>
        public string CreatedByUserId { get; set; }

        /// <summary>
        /// Email of the user who created the bot.
        /// </summary>
        public string CreatedByLoginEmail { get; set; }

        /// <summary>
        /// Tell if this bot is the support bot of Rainbow
        /// </summary>
        /// <remarks>Indicate of the bot is the support bot of Rainbow. It would appear if your Rainbow application support the Rainbow contact service. Display a badge over the bot avatar</remarks>
        public bool IsRainbowSupportBot { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Gets a string representation of the bot
        /// </summary>
        /// <returns>Return string that identify the bot (like name, jid, id, etc.)</returns>
        public override string ToString()
        {
            return ToStringInternal(false, "medium");
        }

        /// <summary>
        /// Gets a string representation of the bot
        /// </summary>
        /// <returns>Return string that identify the bot (like name, jid, id, etc.)</returns>
        public string ToString(string details = "medium")
        {
            return ToStringInternal(false, details);
        }

        /// <summary>
        /// Gets a string representation of the bot. The result string hides sensitive values.
        /// </summary>
        /// <returns>Return string that identify the bot (like name, jid, id, etc.)</returns>
        public string ToLogString(string details)
        {
            return ToStringInternal(true, details);
        }

        internal string ToStringInternal(bool asLog, string details)
        {
            string Tab = Util.LogElementSeparator();
            // Peer and Capabilities are dereferenced without null checks, so a Bot built by hand
            // must set both before it is printed.
            string stringInfos = Peer.ToStringInternal(asLog, details);

            // The detail levels are cumulative: "small" gives peer info only, "medium" adds the
            // badge and capabilities, and any other value adds avatar and creator fields.
            if (details == "small")
            {
                return stringInfos;
            }

            stringInfos += Tab + "IsRainbowSupportBot:[" + IsRainbowSupportBot + "]" + Tab + "Capabilities:[" + string.Join(",", Capabilities.ToArray()) + "]";
            if (details == "medium")
            {
                return stringInfos;
            }

            stringInfos += Tab + "AvatarId:[" + AvatarId + "]" + Tab +
                "LastAvatarUpdateDate:[" + LastAvatarUpdateDate + "]" + Tab +
                "CreatedByUserId:[" + CreatedByUserId + "]" + Tab +
                "CreatedByLoginEmail:[" + Util.ToEmailInternal(asLog, CreatedByLoginEmail) + "]";
            return stringInfos;
        }

        /// <summary>
        /// Same as FromJson: false (and null) when the node gives no Bot.
        /// </summary>
        public static bool TryJsonParse(JSONNode jsonNode, out Bot bot)
        {
            bot = FromJson(jsonNode);
            return bot != null;
        }

        public static Bot FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// When nodeName is given, the parser descends into that child once and then parses it with
        /// no further name. Missing string fields become "", and any exception during parsing
        /// yields null rather than a partial bot.
        /// </summary>
        public static Bot FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if ((jsonNode == null) || (!jsonNode.IsObject)) return null;
            if (!string.IsNullOrWhiteSpace(nodeName)) return FromJson(jsonNode[nodeName], null);

            try
            {
                Bot returnedObject = new Bot();

                returnedObject.Peer = new Peer();
                returnedObject.Peer.Id = UtilJson.AsString(jsonNode, "id", "");
                returnedObject.Peer.Jid = UtilJson.AsString(jsonNode, "jid", "");
                returnedObject.Peer.DisplayName = UtilJson.AsString(jsonNode, "name", "");
                // The JSON has no peer type, so the type is fixed here. This lets shared peer code
                // tell bots apart from users.
                returnedObject.Peer.Type = "bot";
                returnedObject.AvatarId = UtilJson.AsString(jsonNode, "avatarId", "");
                returnedObject.Capabilities = UtilJson.AsStringList(jsonNode, "capabilities");
                returnedObject.LastAvatarUpdateDate = UtilJson.AsDateTime(jsonNode, "lastAvatarUpdateDate");
                returnedObject.CreatedByUserId = UtilJson.AsString(jsonNode, "createdByUserId", "");
                returnedObject.CreatedByLoginEmail = UtilJson.AsString(jsonNode, "createdByLoginEmail", "");
                returnedObject.IsRainbowSupportBot = UtilJson.AsBoolean(jsonNode, "isRainbowSupportBot", false);

                return returnedObject;
            }
            catch
            { }

            return null;
        }
        #endregion Public Methods
    }
}
