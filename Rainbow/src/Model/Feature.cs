/*
 * Holds one company feature read from JSON, together with a set of feature reference strings and a
 * short text form. FromJson's string overload parses the text and delegates to the node overload,
 * which can unwrap one named child and then fills every property through UtilJson. The ToString
 * and ToLogString variants all route to ToStringInternal. Input that is not an object, or an
 * exception while reading, gives null.
 */
using System;
using Rainbow.Model;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// DataMapper class to represent the data associated to an company feature
    /// </summary>
    public class Feature
    {
        /// <summary>
        /// Each of these constants holds a string equal to its own name, except CLOUD_PBX further
        /// down.
        /// </summary>
        internal const string WEBRTC_CONFERENCE_ALLOWED = "WEBRTC_CONFERENCE_ALLOWED";
        internal const string CONFERENCE_RECORDING = "CONFERENCE_RECORDING";
        internal const string MSO365_DIRECTORY_SEARCH = "MSO365_DIRECTORY_SEARCH";

        internal const string TELEPHONY_PHONE_BOOK = "TELEPHONY_PHONE_BOOK";

        internal const string TELEPHONY_BASIC_CALL = "TELEPHONY_BASIC_CALL";
        internal const string TELEPHONY_WEBRTC_PSTN_CALLING = "TELEPHONY_WEBRTC_PSTN_CALLING";
        internal const string TELEPHONY_TRANSFER_CALL = "TELEPHONY_TRANSFER_CALL";
        internal const string TELEPHONY_CONFERENCE_CALL = "TELEPHONY_CONFERENCE_CALL";
        internal const string TELEPHONY_CALL_FORWARD = "TELEPHONY_CALL_FORWARD";
        internal const string TELEPHONY_NOMADIC = "TELEPHONY_NOMADIC";

        /// <summary>
        /// CLOUD_PBX holds "USE_CLOUD_PBX", so text matching against this feature must use that
        /// value and not the constant's name.
        /// </summary>
        internal const string CLOUD_PBX = "USE_CLOUD_PBX";
        internal const string CLOUD_PBX_PERSONAL_ROUTINES = "CLOUD_PBX_PERSONAL_ROUTINES";
        internal const string CLOUD_PBX_PHONES_GETLOGS = "CLOUD_PBX_PHONES_GETLOGS";
        internal const string CLOUD_PBX_GROUP_CALL_LOG = "CLOUD_PBX_GROUP_CALL_LOG";
        internal const string CLOUD_PBX_WELCOME = "CLOUD_PBX_WELCOME";
        internal const string CLOUD_PBX_CALL_QUEUE_RECORDING = "CLOUD_PBX_CALL_QUEUE_RECORDING";
        internal const string CLOUD_PBX_BYOT = "CLOUD_PBX_BYOT";
        internal const string CLOUD_PBX_CALENDARS_BY_USERS = "CLOUD_PBX_CALENDARS_BY_USERS";
        internal const string CLOUD_PBX_MANAGER_ASSISTANT = "CLOUD_PBX_MANAGER_ASSISTANT";
        internal const string CLOUD_PBX_PHONES_GROUP_WITHDRAW = "CLOUD_PBX_PHONES_GROUP_WITHDRAW";

        public string FeatureId { get; set; }
        public string FeatureUniqueRef { get; set; }
        public string FeatureName { get; set; }
        public string FeatureType { get; set; }
        public bool IsEnabled { get; set; }
        public int LimitMin { get; set; }
        public int LimitMax { get; set; }
        public DateTime AddedDate { get; set; }
        public DateTime LastUpdateDate { get; set; }

        /// <summary>
        /// This overload sits beside the override because a method with a default parameter does
        /// not override object.ToString; string interpolation and other parameterless callers reach
        /// the override below.
        /// </summary>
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
        /// With separator S, FeatureUniqueRef "CLOUD_PBX_WELCOME" and IsEnabled true, the result is
        /// "SFeatureUniqueRef:[CLOUD_PBX_WELCOME]SIsEnabled:[True]", so the text starts with a
        /// separator.
        /// </summary>
        internal string ToStringInternal(bool asLog, string details)
        {
            string separator = Util.LogElementSeparator();

            return $"{separator}FeatureUniqueRef:[{this.FeatureUniqueRef}]{separator}IsEnabled:[{this.IsEnabled}]";
        }

        public static Feature FromJson(string jsonString, string nodeName = null)
        {
            return Feature.FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static Feature FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject) return null;

            // Only one level is unwrapped, because the child is parsed without a name.
            if (!string.IsNullOrWhiteSpace(nodeName))
                return Feature.FromJson(jsonNode[nodeName]);

            try
            {
                Feature feature = new Feature
                {
                    FeatureId = UtilJson.AsString(jsonNode, "featureId"),
                    FeatureUniqueRef = UtilJson.AsString(jsonNode, "featureUniqueRef"),
                    FeatureName = UtilJson.AsString(jsonNode, "featureName"),
                    FeatureType = UtilJson.AsString(jsonNode, "featureType"),
                    IsEnabled = UtilJson.AsBoolean(jsonNode, "isEnabled"),
                    LimitMin = UtilJson.AsInt(jsonNode, "limitMin"),
                    LimitMax = UtilJson.AsInt(jsonNode, "limitMax"),
                    AddedDate = UtilJson.AsDateTime(jsonNode, "addedDate"),
                    LastUpdateDate = UtilJson.AsDateTime(jsonNode, "lastUpdateDate")
                };
                return feature;
            }
            catch { }
            return null;
        }

    }
}
