using Rainbow.SimpleJSON;
using System;

namespace Rainbow.Model
{
    /// <summary>
    /// Represents information about a TV user.
    /// </summary>
    public class TVUser
    {
        /// <summary>
        /// Parse JSON from JSON formatted string to build a new TVUser object.
        /// </summary>
        /// <param name="jsonString">JSON to parse, as a string</param>
        /// <param name="nodeName">If provided, specify the specific node to analyse</param>
        /// <returns>A new TVUser object build based on given JSON, as a string, or <see langword="null" /> if parsing failed.</returns>
        public static TVUser FromJson(string jsonString, string nodeName = null)
        {
            // Delegates to the node overload, so a string that does not parse to a JSON object
            // gives null rather than a TVUser.
            return FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// <summary>
        /// Parse JSON from <see cref="JSONNode"/> to build a new TVUser object.
        /// </summary>
        /// <param name="jsonNode">JSON to parse, as a <see cref="JSONNode"/></param>
        /// <param name="nodeName">If provided, specify the specific node to analyse</param>
        /// <returns>A new TVUser object build based on given JSON, as a <see cref="JSONNode"/>, or <see langword="null" /> if parsing failed.</returns>
        public static TVUser FromJson(JSONNode jsonNode, string nodeName = null)
        {
            // Arrays, plain values and a missing node are all rejected here, so callers get null
            // instead of an object full of empty strings.
            if (jsonNode == null || !jsonNode.IsObject)
            {
                return null;
            }
            // Only one level of nesting is followed: the recursive call passes no node name, so
            // the child node itself must hold the TVUser fields.
            if (!string.IsNullOrWhiteSpace(nodeName))
            {
                return FromJson(jsonNode[nodeName]);
            }

            // Any exception while reading fields is swallowed and ends in the null return below,
            // so a partly built TVUser is never handed out.
            try
            {
                // Missing string fields become empty strings, never null, so callers can compare
                // them without a null check. StatusUpdateDate has no default here and depends on
                // what UtilJson.AsDateTime returns for a missing key.
                return new TVUser
                {
                    // Parse Id
                    Id = UtilJson.AsString(jsonNode, "id", ""),

                    // Parse LoginEmail
                    LoginEmail = UtilJson.AsString(jsonNode, "loginEmail", ""),

                    // Parse Password
                    Password = UtilJson.AsString(jsonNode, "password", ""),

                    // Parse UserId
                    UserId = UtilJson.AsString(jsonNode, "userId", ""),

                    // Parse Name
                    Name = UtilJson.AsString(jsonNode, "name", ""),

                    // Parse Location
                    Location = UtilJson.AsString(jsonNode, "location", ""),

                    // Parse LocationDetail
                    LocationDetail = UtilJson.AsString(jsonNode, "locationDetail", ""),

                    // Parse Room
                    Room = UtilJson.AsString(jsonNode, "room", ""),

                    // Parse CompanyId
                    CompanyId = UtilJson.AsString(jsonNode, "companyId", ""),

                    // Parse Status
                    Status = UtilJson.AsString(jsonNode, "status", ""),

                    // Parse StatusUpdateDate
                    StatusUpdateDate = UtilJson.AsDateTime(jsonNode, "statusUpdateDate"),

                    // Parse SubscriptionId
                    SubscriptionId = UtilJson.AsString(jsonNode, "subscriptionId", ""),

                    // Parse ActivationCodegenerationStatus
                    ActivationCodeGenerationStatus = UtilJson.AsString(jsonNode, "activationCodeGenerationStatus", ""),
                };
            }
            catch
            {
                // Nothing to do
            }
            // Reached only when building the object threw.
            return null;
        }

        /// <summary>
        /// Returns a human-readable string representation of the <see cref="TVUser"/> object.
        /// </summary>
        /// <returns>A human-readable string representation of the <see cref="TVUser"/> object.</returns>
        public override string ToString()
        {
            // The separator is fetched once and put in front of every field, so each field starts
            // its own log element.
            string LE = Util.LogElementSeparator();
            // Password and LoginEmail are left out of the log text. The free-text fields go
            // through Util.LogString, while the ids and status are written as they are.
            return $"{LE}Id:[{Id}]" +
                $"{LE}UserId:[{UserId}]" +
                $"{LE}Name:[{Util.LogString(Name)}]" +
                $"{LE}Location:[{Util.LogString(Location)}]" +
                $"{LE}LocationDetail:[{Util.LogString(LocationDetail)}]" +
                $"{LE}Room:[{Util.LogString(Room)}]" +
                $"{LE}CompanyId:[{CompanyId}] " +
                $"{LE}Status:[{Status}]" +
                $"{LE}StatusUpdateDate:[{StatusUpdateDate}]" +
                $"{LE}SubscriptionId:[{SubscriptionId}]" +
                $"{LE}ActivationCodeGenerationStatus:[{ActivationCodeGenerationStatus}]";
        }

        #region Accessors

        /// <summary>
        /// Retrieves the unique Id that identifies the TV user.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Retrieves the login email address of the TV user.
        /// </summary>
        public string LoginEmail { get; set; }

        /// <summary>
        /// Retrieves the current password of the TV user.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Retrieves the user Id of the TV user.
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Retrieves the name of the TV user.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Retrieves the physical location of the TV.
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// Retrieves the location details of the TV.
        /// </summary>
        public string LocationDetail { get; set; }

        /// <summary>
        /// Retrieves the room where the TV is located.
        /// </summary>
        public string Room { get; set; }

        /// <summary>
        /// Retrieves the company Id of the TV user.
        /// </summary>
        public string CompanyId { get; set; }

        /// <summary>
        /// Retrieves the status of the TV user.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Retrieves the date of the last status update.
        /// </summary>
        public DateTime StatusUpdateDate { get; set; }

        /// <summary>
        /// Retrieves the subscription Id of the TV user.
        /// </summary>
        public string SubscriptionId { get; set; }

        /// <summary>
        /// Retrieves the activation code generation status.
        /// </summary>
        public string ActivationCodeGenerationStatus { get; set; }

        #endregion Accessors
    }
}
