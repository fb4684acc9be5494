/*
 * Reads a TV resource from a JSON object and renders it as text at three levels of detail.
 * FromJson fills twelve properties: the string overload parses and hands off, and the node
 * overload returns null for a node that isn't an object or on any exception. The three public text
 * methods all call ToStringInternal. They differ in the asLog flag they pass and in whether the
 * detail level can be chosen. That flag is forwarded to Util.ToStringInternal for the name, room
 * and location fields.
 */
using System;

using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// Describe a TV resource managed by Rainbow.
    /// </summary>
    public class TV
    {
        public static TV FromJson(string jsonString, string nodeName = null)
        {
            return TV.FromJson(JSON.Parse(jsonString), nodeName);
        }

        public static TV FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || jsonNode.IsObject == false)
            {
                return null;
            }
            if (!String.IsNullOrWhiteSpace(nodeName))
            {
                // A non-blank nodeName moves to that child once; the recursive call passes no
                // name.
                return TV.FromJson(jsonNode[nodeName]);
            }

            try
            {
                TV tv = new TV
                {
                    Id = UtilJson.AsString(jsonNode, "id"),
                    UserId = UtilJson.AsString(jsonNode, "userId"),
                    Name = UtilJson.AsString(jsonNode, "name"),
                    Location = UtilJson.AsString(jsonNode, "location"),
                    LocationDetail = UtilJson.AsString(jsonNode, "locationDetail"),
                    Room = UtilJson.AsString(jsonNode, "room"),
                    CompanyId = UtilJson.AsString(jsonNode, "companyId"),
                    ActivationCode = UtilJson.AsString(jsonNode, "activationCode"),
                    CodeUpdateDate = UtilJson.AsDateTime(jsonNode, "codeUpdateDate"),
                    Status = UtilJson.AsString(jsonNode, "status"),
                    SubscriptionId = UtilJson.AsString(jsonNode, "subscriptionId"),
                    ActivationCodeGenerationStatus = UtilJson.AsString(jsonNode, "activationCodeGenerationStatus")
                };

                return tv;
            }            
            catch
            {
            }
            
            return null;
        }

        #region Public properties

        public string Id { get; set; }
        public string UserId { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }
        public string LocationDetail { get; set; }
        public string Room { get; set; }
        public string CompanyId { get; set; }
        public string ActivationCode { get; set; }
        public DateTime CodeUpdateDate { get; set; }
        public string Status { get; set; }
        public string SubscriptionId { get; set; }
        public string ActivationCodeGenerationStatus {get; set;}

        #endregion Public properties

        /// <summary>
        /// Gives the log form, with asLog true, at medium detail. A call with no arguments binds
        /// here rather than to ToString(string details = "medium"), because C# prefers the overload
        /// that needs no default value filled in.
        /// </summary>
        public override string ToString() {
            return this.ToStringInternal(true, "medium") ;
        }

        /// <summary>
        /// Gives the same layout with asLog false. An argument must be passed to reach this
        /// overload, for example ToString("full").
        /// </summary>
        public string ToString(string details = "medium") {
            return this.ToStringInternal(false, details) ;
        }

        public string ToLogString(string details = "medium")
        {
            return this.ToStringInternal(true, details);
        }

        /// <summary>
        /// details is matched exactly. "small" returns only the name, and "medium" returns Id,
        /// UserId, Name, Room and Status. Any other string, including null or "Medium", adds the
        /// remaining seven fields.
        /// </summary>
        internal string ToStringInternal(bool asLog, string details) {
            string ts = Util.LogElementSeparator() ;
            // The name is computed once and reused both as the small result and inside the longer
            // forms.
            string name = Util.ToStringInternal(asLog, Name);
            if (details == "small") {
                return name;
            }
            string result = 
                ts + "Id:["+Id + "]" + 
                ts + "UserId:["+UserId + "]" + 
                ts + "Name:["+ name + "]" + 
                ts + "Room:["+Util.ToStringInternal(asLog, Room) + "]" + 
                ts + "Status:["+Status + "]";

            if (details == "medium") {
                return result ;
            }

            // CodeUpdateDate is concatenated through DateTime's default ToString, so its format
            // follows the current culture.
            result +=
                ts + "Location:[" + Util.ToStringInternal(asLog, Location) + "]" +
                ts + "LocationDetail:[" + Util.ToStringInternal(asLog,LocationDetail) + "]" +
                ts + "CompanyId:[" + CompanyId + "]" +
                ts + "ActivationCode:[" + ActivationCode + "]" +
                ts + "CodeUpdateDate:[" + CodeUpdateDate + "]" +
                ts + "SubscriptionId:[" + SubscriptionId + "]" +
                ts + "ActivationCodeGenerationStatus:[" + ActivationCodeGenerationStatus + "]";
            
                return result ;
            
        }

    }
}
