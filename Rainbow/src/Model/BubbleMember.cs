/*
 * Models one member of a bubble: its Peer, role, invitation status and date of addition. FromJson
 * builds it from a member JSON object, FromPeer and FromBubbleMember build it from objects already
 * in memory, and every ToString form goes through ToStringInternal, which also asks the Peer to
 * describe itself at the same level of details.
 */
using Rainbow.SimpleJSON;
using System;

namespace Rainbow.Model
{
    /// <summary>
    /// This class represents a room member.
    /// </summary>
    [Private.RainbowJsonSpecificParser]
    public class BubbleMember
    {
        #region Public Properties

        /// <summary>
        /// Peer information from the member
        /// </summary>
        public Peer Peer { get; set; }

        /// <summary>
        /// The addition date to the room.
        /// </summary>
        public DateTime AdditionDate { get; set; }

        /// <summary>
        /// Role of the member in the room: user, invited_user, moderator, admin, owner
        /// </summary>
        public string Privilege { get; set; }

        /// <summary>
        /// Status (about invitation) of the member in the room: invited, active, declined to let the opportunity to create an ne invitation later.
        /// </summary>
        public string Status { get; set; }
        #endregion Public Properties

        #region Public For Log and override
        public string ToString(string details = "medium")
        {
            return ToStringInternal(false, details);
        }

        public override string ToString()
        {
            return ToStringInternal(false, "medium");
        }

        public string ToLogString(string details = "medium")
        {
            return ToStringInternal(true, details);
        }

        /// <summary>
        /// With "small" the fields are joined by " - " and nothing precedes them; any other value
        /// puts the log separator before every field, the first included. The same details and
        /// asLog values are passed on to the Peer description.
        /// </summary>
        internal string ToStringInternal(bool asLog, string details)
        {
            string TabItem;
            string Tab;
            if (details == "small")
            {
                TabItem = " - ";
                Tab = "";
            }
            else
            {
                Tab = TabItem = Util.LogElementSeparator();
            }

            // AdditionDate uses the round-trip "o" format, so the full date, time and kind are
            // shown whatever the details level.
            return Tab +
                "Peer:[" + Peer.ToStringInternal(asLog, details) + "]" +
                TabItem + "Privilege:[" + Privilege + "]" +
                TabItem + "Status:[" + Status + "]" +
                TabItem + "AdditionDate:[" + AdditionDate.ToString("o") + "]";
        }

        /// <summary>
        /// Builds a new member with the same privilege, status and date and a Peer produced by
        /// Peer.FromPeer; a null argument throws when its Peer is read.
        /// </summary>
        internal static BubbleMember FromBubbleMember(BubbleMember bubbleMember)
        {
            return new BubbleMember()
            {
                Peer = Peer.FromPeer(bubbleMember.Peer),
                Privilege = bubbleMember.Privilege,
                Status = bubbleMember.Status,
                AdditionDate = bubbleMember.AdditionDate
            };
        }

        /// <summary>
        /// The addition date is the moment of the call in UTC, not a date from the server.
        /// </summary>
        internal static BubbleMember FromPeer(Peer peer, string status, string privilege)
        {
            return new BubbleMember()
            {
                Peer = Peer.FromPeer(peer),
                Privilege = privilege,
                Status = status,
                AdditionDate = DateTime.UtcNow
            };
        }
        #endregion Public For Log and override

        public static BubbleMember FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static BubbleMember FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if ((jsonNode == null) || (!jsonNode.IsObject)) return null;
            if (!string.IsNullOrWhiteSpace(nodeName)) return FromJson(jsonNode[nodeName], null);

            try
            {
                BubbleMember returnedObject = new BubbleMember();

                // The server keys are userId and jid_im; the display name is not read, and Type is
                // set to "user" whatever the JSON holds.
                returnedObject.Peer = new Peer();
                returnedObject.Peer.Id = UtilJson.AsString(jsonNode, "userId", "");
                returnedObject.Peer.Jid = UtilJson.AsString(jsonNode, "jid_im", "");
                returnedObject.Peer.Type = "user";
                returnedObject.AdditionDate = UtilJson.AsDateTime(jsonNode, "additionDate");
                returnedObject.Privilege = UtilJson.AsString(jsonNode, "privilege", "");
                returnedObject.Status = UtilJson.AsString(jsonNode, "status", "");

                return returnedObject;
            }
            catch
            { }

            return null;
        }
    }
}
