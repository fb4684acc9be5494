/*
 * Represents a company join link: its id and company, the admin who created it, whether it is
 * enabled, how many users registered against a maximum, its dates and a description. FromJson
 * follows the same pattern as the other models: reject non-objects, optionally descend into one
 * named child, map the keys, and return null if anything throws. ToStringInternal builds three
 * detail levels for display and logs.
 */
using System;
using System.Web;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// This object represents a JoinCompanyLink
    /// </summary>
    public class JoinCompanyLink
    {
        /// <summary>
        /// Id of the joinCompanyLink
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Id of the company the joinCompanyLink is belonging to
        /// </summary>
        public string CompanyId { get; set; }

        /// <summary>
        /// Id of the admin who created the joinCompanyLink
        /// </summary>
        public string CreatedByAdminId { get; set; }

        /// <summary>
        /// Indicates if the current JoinCompanyLink is enabled
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Number of users that sign up with this JoinCompanyLink
        /// </summary>
        public int NbUsersRegistered { get; set; }

        /// <summary>
        /// Date of creation of the currentJoinCompanyLink
        /// </summary>
        public DateTime CreationDate { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Expiration date of the current JoinCompanyLink
        /// </summary>
        public DateTime ExpirationDate { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Description of the current joinCompanyLink
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Maximum number of users who could sign up with this JoinCompanyLink
        /// </summary>
        public int MaxNumberUsers { get; set; }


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
        /// Exactly "small" returns only Id and IsEnabled joined by " - ", with no leading
        /// separator. Every other value builds the medium set of five fields, each prefixed with
        /// Util.LogElementSeparator(). Only "medium" stops there, so "detailed" and any
        /// unrecognised string also get the four extra fields.
        /// </summary>
        internal string ToStringInternal(bool asLog, string details)
        {
            if (details == "small")
            {
                return $"Id:[{Id}] - IsEnabled:[{IsEnabled}]";
            }

            string separator = Util.LogElementSeparator();
            // Dates use the round-trip "o" format. An instance whose date still holds
            // DateTime.MinValue prints it as 0001-01-01T00:00:00.0000000.
            string res = $"{separator}Id:[{Id}]" +
                         $"{separator}IsEnabled:[{IsEnabled}]" +
                         $"{separator}MaxNumberUsers:[{MaxNumberUsers}]" +
                         $"{separator}NbUsersRegistered:[{NbUsersRegistered}]" +
                         $"{separator}ExpirationDate:[{ExpirationDate.ToString("o")}]";

            if (details == "medium")
            {
                return res;
            }

        // Description is free text, so it goes through Util.ToStringInternal together with asLog;
        // the other fields are printed as stored.
        res +=   $"{separator}CompanyId:[{CompanyId}]" +
                 $"{separator}CreatedByAdminId:[{CreatedByAdminId}]" +
                 $"{separator}CreationDate:[{CreationDate.ToString("o")}]" +
                 $"{separator}Description:[{Util.ToStringInternal(asLog, Description)}]";
            return res;
        }

        /// <summary>
        /// Construction from json string containing all Array datas
        /// </summary>
        public static JoinCompanyLink FromJson(string jsonString, string nodeName = null)
        {
            // Parses the text and hands the node to the overload below with the same nodeName.
            return FromJson(JSON.Parse(jsonString), nodeName);
        }


        /// <summary>
        /// Construction from json object containing all datas (for connected user)
        /// </summary>
        public static JoinCompanyLink FromJson(JSONNode jsonNode, string nodeName = null)
        {
            if (jsonNode == null || !jsonNode.IsObject)
            {
                return null;
            }
            if (!string.IsNullOrWhiteSpace(nodeName))
            {
                // Only one level is followed, because the child is parsed with no nodeName.
                // FromJson(root, "link") maps root["link"], or returns null if that child is not
                // an object.
                return FromJson(jsonNode[nodeName]);
            }

            try
            {
                // Counters come through UtilJson.AsInt and the enabled flag through
                // UtilJson.AsBoolean. The object initializer replaces the DateTime.MinValue
                // property defaults with whatever UtilJson.AsDateTime returns. Any exception
                // during mapping makes the method return null.
                var joinCompanyLink = new JoinCompanyLink
                {
                    Id = UtilJson.AsString(jsonNode, "id"),
                    CompanyId = UtilJson.AsString(jsonNode, "companyId"),
                    CreatedByAdminId = UtilJson.AsString(jsonNode, "createdByAdminId"),
                    IsEnabled = UtilJson.AsBoolean(jsonNode, "isEnabled"),
                    NbUsersRegistered = UtilJson.AsInt(jsonNode, "nbUsersRegistered"),

                    CreationDate = UtilJson.AsDateTime(jsonNode, "creationDate"),
                    ExpirationDate = UtilJson.AsDateTime(jsonNode, "expirationDate"),

                    Description = UtilJson.AsString(jsonNode, "description"),
                    MaxNumberUsers = UtilJson.AsInt(jsonNode, "maxNumberUsers")

                };

                return joinCompanyLink;
            }
            catch { }

            return null;
        }
    }
}
