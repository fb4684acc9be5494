/*
 * Models an invitation record and its paged list, both parsed from server JSON.
 * Invitation.FromJson reads a flat JSON object into string and date properties.
 * InvitationsListData.FromJson walks the "data" array, hands each element to Invitation.FromJson
 * and drops those that come back null. Both parsers accept either raw text or an already parsed
 * node, plus an optional nodeName that selects a child object first. Any exception while building
 * an object turns the whole result into null rather than a partly filled object.
 */
using System;
using System.Collections.Generic;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// This object represents an invitation between two entities of the Rainbow community
    /// </summary>
    public class Invitation
    {
        /// <summary>
        /// Invitation Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// User Id of the invited person
        /// </summary>
        public string InvitedUserId { get; set; }

        /// <summary>
        /// Phone Number of the invited user. Can be empty is InvitedUserEmail is filled
        /// </summary>
        public string InvitedPhoneNumber { get; set; }

        /// <summary>
        /// Email of the invited user. Can be empty is InvitedPhoneNumber is filled
        /// </summary>
        public string InvitedUserEmail { get; set; }

        /// <summary>
        /// User Id of the inviting user
        /// </summary>
        public string InvitingUserId { get; set; }

        /// <summary>
        /// Email of the inviting user
        /// </summary>
        public string InvitingUserEmail { get; set; }

        /// <summary>
        /// Requested language of the invitation sent to the invited user.
        /// </summary>
        public string RequestedNotificationLanguage { get; set; }

        /// <summary>
        /// Date of the invitation
        /// </summary>
        public DateTime InvitingDate { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Date of the last notification received by Rainbow
        /// </summary>
        public DateTime LastNotificationDate { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Date after which the inviting user is authorized to send a new invitation email in case the previous one was deleted 
        /// by the automated purging process
        /// </summary>
        public DateTime AuthorizedReSendInvitationDate { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Status of the invitation. Can be 'pending', 'accepted' or 'deleted'
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Type of the invitation. Can be 'SENT' or 'RECEIVED'
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Construction from json string containing all datas (for connected user)
        /// </summary>
        public static Invitation FromJson(string jsonString, string nodeName = null)
        {
            // Parses the text, then defers to the node overload with the same nodeName, so both
            // entry points share one set of rules.
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Construction from json object containing all datas (for connected user)
        /// </summary>
        public static Invitation FromJson(JSONNode jsonNode, string nodeName = null)
        {
            // Arrays, strings and other non-object nodes are rejected up front, so a wrong node
            // returns null instead of an object with empty fields.
            if (jsonNode == null || !jsonNode.IsObject)
            {
                return null;
            }
            if (!string.IsNullOrWhiteSpace(nodeName))
            {
                // The child is parsed without nodeName, so only one level of nesting is followed.
                // FromJson(root, "invitation") reads root["invitation"] and maps its fields only
                // if that child is an object.
                return FromJson(jsonNode[nodeName]);
            }

            try
            {
                // The object initializer runs after the property initializers, so the three dates
                // always take whatever UtilJson.AsDateTime returns. The DateTime.MinValue defaults
                // apply only to instances built directly with new Invitation(). The keys are the
                // camelCase forms of the property names.
                var invitation = new Invitation
                {

                    Id = UtilJson.AsString(jsonNode, "id"),
                    InvitedUserId = UtilJson.AsString(jsonNode, "invitedUserId"),
                    InvitedPhoneNumber = UtilJson.AsString(jsonNode, "invitedPhoneNumber"),
                    InvitedUserEmail = UtilJson.AsString(jsonNode, "invitedUserEmail"),
                    InvitingUserId = UtilJson.AsString(jsonNode, "invitingUserId"),
                    InvitingUserEmail = UtilJson.AsString(jsonNode, "invitingUserEmail"),
                    RequestedNotificationLanguage = UtilJson.AsString(jsonNode, "requestedNotificationLanguage"),

                    InvitingDate = UtilJson.AsDateTime(jsonNode, "invitingDate"),
                    LastNotificationDate = UtilJson.AsDateTime(jsonNode, "lastNotificationDate"),
                    AuthorizedReSendInvitationDate = UtilJson.AsDateTime(jsonNode, "authorizedReSendInvitationDate"),

                    Status = UtilJson.AsString(jsonNode, "status"),
                    Type = UtilJson.AsString(jsonNode, "type"),
                };

                return invitation;
            }
            catch { }

            return null;
        }
    }

    /// <summary>
    /// This object is a list of Invitation enriched by paging capacity
    /// </summary>
    class InvitationsListData : ListWithOffset<Invitation>
    {
        public static new InvitationsListData FromJson(string jsonString, string nodeName = null)
        {
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static new InvitationsListData FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
            {
                return null;
            }
            if (!string.IsNullOrWhiteSpace(nodeName))
            {
                return FromJson(jsonNode[nodeName]);
            }

            try
            {
                // SetValues is called twice: first with the whole response node, then with the
                // count of elements that parsed, but the second call happens only when a "data"
                // array is present. If "data" is missing or not an array, Data is not assigned
                // here and the second call is skipped.
                var res = new InvitationsListData();
                res.SetValues(jsonNode);

                var jsonData = jsonNode["data"];
                if (jsonData != null && jsonData.IsArray)
                {
                    res.Data = new List<Invitation>();
                    foreach (KeyValuePair<string, JSONNode> kval in jsonData)
                    {
                        // An element that is not an object, or whose mapping threw, comes back
                        // null and is left out, so Data.Count can be smaller than the array
                        // length.
                        var element = Invitation.FromJson(kval);
                        if (element != null)
                        {
                            res.Data.Add(element);
                        }
                    }
                    res.SetValues(res.Data.Count);
                }

                return res;
            }
            catch { }

            return null;
        }
    }
}
