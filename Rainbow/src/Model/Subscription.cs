/*
 * Reads a subscription record from a JSON object: its subscription, offer and profile ids and
 * names, a status string, an isDefault flag and an assignation date. Parsing from text goes
 * through the node overload, which is the only place fields are read. It returns null for a node
 * that isn't an object, or when a read throws.
 */
using System;

using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    public class Subscription
    {
        public static Subscription FromJson(string jsonString, string nodeName = null)
        {
            return Subscription.FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static Subscription FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || jsonNode.IsObject == false)
            {
                return null;
            }
            if (!String.IsNullOrWhiteSpace(nodeName))
            {
                // A non-blank nodeName selects that child and recurses with no name, so at most
                // one level is stepped into.
                return Subscription.FromJson(jsonNode[nodeName]);
            }

            try
            {
                Subscription result = new Subscription
                {
                    SubscriptionId = UtilJson.AsString(jsonNode, "subscriptionId"),
                    OfferId = UtilJson.AsString(jsonNode, "offerId"),
                    OfferName = UtilJson.AsString(jsonNode, "offerName"),
                    ProfileId = UtilJson.AsString(jsonNode, "profileId"),
                    ProfileName = UtilJson.AsString(jsonNode, "profileName"),
                    Status = UtilJson.AsString(jsonNode, "status"),
                    IsDefault = UtilJson.AsBoolean(jsonNode, "isDefault"),
                    AssignationDate = UtilJson.AsDateTime(jsonNode, "assignationDate")
                };

                return result;
            }
            catch
            {
            }
            return null;
        }

        #region Public properties

        public string SubscriptionId { get; set; }
        public string OfferId { get; set; }
        public string OfferName { get; set; }
        public string ProfileId { get; set; }
        public string ProfileName { get; set; }
        public string Status { get; set; }
        public bool IsDefault { get; set; }
        /// <summary>
        /// Stored as a non-nullable DateTime, so it holds a value even when the JSON has none; that
        /// value is whatever UtilJson.AsDateTime returns.
        /// </summary>
        public DateTime AssignationDate { get; set; }

        #endregion Public properties
    }
}
