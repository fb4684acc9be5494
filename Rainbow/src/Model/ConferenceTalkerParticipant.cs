using Rainbow.Private;
using Rainbow.SimpleJSON;
using System;

namespace Rainbow.Model
{
    /// <summary>
    /// This class contains conference talking participants.
    /// </summary>
    [RainbowJsonSpecificParser]
    public class ConferenceTalkerParticipant
    {
        /// <summary>
        ///  Peer talking in conference.
        /// </summary>
        public Peer Peer { get; set; }

        /// <summary>
        ///  Talking times of talker.
        /// </summary>
        public int TalkingTime { get; set; }

        /// <summary>
        /// Display object.
        /// </summary>
        public override string ToString()
        {
            var EOL = Util.LogElementSeparator();
            return $"{this.Peer}" + EOL + $"TalkingTime:[{TalkingTime}]";
        }

        #region JSON
        /// <summary>
        /// (For internal usage) Create an ConferenceTalkerParticipant from a JSON string
        /// </summary>
        /// <param name="jsonString">The JSON String</param>
        /// <param name="nodeName">The optional node to look</param>
        /// <returns>An instance of ConferenceTalkerParticipant or null in case of error</returns>
        public static ConferenceTalkerParticipant FromJson(string jsonString, string nodeName = null)
        {
            // Parsing is delegated. A non-object root gives null.
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// (For internal usage) Create an ConferenceTalkerParticipant from a JSON Node
        /// </summary>
        /// <param name="jsonNode">The JSON String</param>
        /// <param name="nodeName">The optional node to look</param>
        /// <returns>An instance of ConferenceTalkerParticipant or null in case of error</returns>
        public static ConferenceTalkerParticipant FromJson(JSONNode jsonNode, string nodeName = null)
        {
            // A null or non-object node gives null, and ConferenceTalkingTime then drops the
            // entry.
            if (jsonNode is null || !jsonNode.IsObject)
                return null;
            if (!string.IsNullOrWhiteSpace(nodeName))
                return FromJson(jsonNode[nodeName], null);

            try
            {
                ConferenceTalkerParticipant instance = new ConferenceTalkerParticipant();
                // The Peer kind depends on userId. A blank userId gives a phone-number Peer.
                // Otherwise it is a contact Peer that also keeps the phone number.
                string userId = UtilJson.AsString(jsonNode, "userId");
                string phoneNumber = UtilJson.AsString(jsonNode, "phoneNumber");
                if (string.IsNullOrWhiteSpace(userId))
                    instance.Peer = Peer.FromPhoneNumber(phoneNumber);
                else
                {
                    instance.Peer = Peer.FromContactId(userId);
                    // This assumes Peer.FromContactId returns non-null for a non-blank id. A null
                    // would throw here and be swallowed, giving null.
                    instance.Peer.PhoneNumber = phoneNumber;
                }
                // A missing or non-numeric "talkingTime" yields UtilJson.AsInt's default, not an
                // error.
                instance.TalkingTime = UtilJson.AsInt(jsonNode, "talkingTime");

                return instance;
            }
            catch { }
            return null;
        }
        #endregion

    }
}
