/*
 * Maps a phone-book contact to and from a JSON object with camelCase keys. ToJson wraps ToJsonNode
 * and turns its node into text. FromJson's string overload parses and delegates to the node
 * overload, which can unwrap one named child before reading each field through UtilJson. The keys
 * written in ToJsonNode and read in FromJson are the same, so a contact written and read back
 * keeps its values, and renaming a key on only one side breaks that. Exceptions raised while
 * building a node or a contact are swallowed and become a null result.
 */
using System.Collections.Generic;
using Rainbow.Private;
using Rainbow.SimpleJSON;

namespace Rainbow.Model
{
    /// <summary>
    /// Data Mapper class to represent the data associated to a Directory Contact of a phone book
    /// </summary>
    [RainbowJsonNeedSerialization]
    public class DirectoryContact
    {
        public string Id { get; set; }
        public string CompanyId { get; set; }
        public string UserId { get; set; }
        public string Type { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CompanyName { get; set; }
        public string Department { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public List<string> MobilePhoneNumbers { get; set; }
        public List<string> WorkPhoneNumbers { get; set; }
        public List<string> OtherPhoneNumbers { get; set; }
        public string JobTitle { get; set; }
        public string EMail { get; set; }
        public List<string> Tags { get; set; }
        public string Custom1 { get; set; }
        public string Custom2 { get; set; }

        /// <summary>
        /// Get the JSON string matching the instance of the current class.
        /// It is mainly used to serialize objects in Rainbow.Berry.
        /// </summary>
        /// <param name="directoryContact">The DirectoryContact instance.</param>
        /// <returns>The JSON string or <c>null</c>.
        /// Null value is returned when an exception is raised.</returns>
        public static string ToJson(DirectoryContact directoryContact)
        {
            // A null result means either that the contact was null or that building or printing
            // the node threw, and callers cannot tell these cases apart.
            try
            {
                // Serialization goes through ToJsonNode so both methods share one key mapping;
                // only the conversion to text is added here.
                JSONNode jsonNode = ToJsonNode(directoryContact);
                if (jsonNode != null)
                    return jsonNode.ToString();
            }
            catch { }
            return null;
        }
        /// <summary>
        /// Get a JSON node matching the instance of the current class.
        /// It is mainly used to serialize objects in Rainbow.Berry.
        /// </summary>
        /// <param name="directoryContact">The DirectoryContact instance.</param>
        /// <returns>The JSON node or <c>null</c>.
        /// Null value is returned when an exception is raised.</returns>
        public static JSONNode ToJsonNode(DirectoryContact directoryContact)
        {
            // Checked before the try, so a null contact returns null without creating an empty
            // JSON object.
            if (directoryContact == null)
                return null;
            try
            {
                JSONObject jsonObject = new JSONObject();
                // Keys here must stay identical to the ones FromJson reads, or a contact written
                // and read back loses the renamed field.
                UtilJson.AddNode(jsonObject, "id", directoryContact.Id);
                UtilJson.AddNode(jsonObject, "companyId", directoryContact.CompanyId);
                UtilJson.AddNode(jsonObject, "userId", directoryContact.UserId);
                UtilJson.AddNode(jsonObject, "type", directoryContact.Type);
                UtilJson.AddNode(jsonObject, "firstName", directoryContact.FirstName);
                UtilJson.AddNode(jsonObject, "lastName", directoryContact.LastName);
                UtilJson.AddNode(jsonObject, "companyName", directoryContact.CompanyName);
                UtilJson.AddNode(jsonObject, "department", directoryContact.Department);
                UtilJson.AddNode(jsonObject, "street", directoryContact.Street);
                UtilJson.AddNode(jsonObject, "city", directoryContact.City);
                UtilJson.AddNode(jsonObject, "state", directoryContact.State);
                UtilJson.AddNode(jsonObject, "postalCode", directoryContact.PostalCode);
                UtilJson.AddNode(jsonObject, "country", directoryContact.Country);
                // The three list properties go through the string-list overload of AddNode, and
                // FromJson reads the same keys back with AsStringList.
                UtilJson.AddNode(jsonObject, "mobilePhoneNumbers", directoryContact.MobilePhoneNumbers);
                UtilJson.AddNode(jsonObject, "workPhoneNumbers", directoryContact.WorkPhoneNumbers);
                UtilJson.AddNode(jsonObject, "otherPhoneNumbers", directoryContact.OtherPhoneNumbers);
                UtilJson.AddNode(jsonObject, "jobTitle", directoryContact.JobTitle);
                UtilJson.AddNode(jsonObject, "eMail", directoryContact.EMail);
                UtilJson.AddNode(jsonObject, "tags", directoryContact.Tags);
                UtilJson.AddNode(jsonObject, "custom1", directoryContact.Custom1);
                UtilJson.AddNode(jsonObject, "custom2", directoryContact.Custom2);
                return jsonObject;
            }
            catch { }
            return null;
        }

        /// Returns a DirectoryContact object from its JSON string definition.
        public static DirectoryContact FromJson(string jsonString, string nodeName = null)
        {
            // JSON.Parse runs outside any try here, so anything it throws reaches the caller
            // instead of becoming null.
            return DirectoryContact.FromJson(JSON.Parse(jsonString), nodeName);
        }

        /// Returns a DirectoryContact object from its JSON node definition.
        public static DirectoryContact FromJson(JSONNode jsonNode, string nodeName = null)
        {
            // Arrays, primitives and null give null, and so does a non-object child reached
            // through nodeName.
            if (jsonNode == null || !jsonNode.IsObject) return null;

            // For input {"contact": {...}} with nodeName "contact", the inner object is passed to
            // a second call without a name, so exactly one level is unwrapped.
            if (!string.IsNullOrWhiteSpace(nodeName))
                return DirectoryContact.FromJson(jsonNode[nodeName]);

            try
            {
                // All fields come from the same node; what a missing key turns into is decided by
                // UtilJson, not by this initializer.
                DirectoryContact directoryContact = new DirectoryContact
                {
                    Id = UtilJson.AsString(jsonNode, "id"),
                    CompanyId = UtilJson.AsString(jsonNode, "companyId"),
                    UserId = UtilJson.AsString(jsonNode, "userId"),
                    Type = UtilJson.AsString(jsonNode, "type"),
                    FirstName = UtilJson.AsString(jsonNode, "firstName"),
                    LastName = UtilJson.AsString(jsonNode, "lastName"),
                    CompanyName = UtilJson.AsString(jsonNode, "companyName"),
                    Department = UtilJson.AsString(jsonNode, "department"),
                    Street = UtilJson.AsString(jsonNode, "street"),
                    City = UtilJson.AsString(jsonNode, "city"),
                    State = UtilJson.AsString(jsonNode, "state"),
                    PostalCode = UtilJson.AsString(jsonNode, "postalCode"),
                    Country = UtilJson.AsString(jsonNode, "country"),
                    MobilePhoneNumbers = UtilJson.AsStringList(jsonNode, "mobilePhoneNumbers"),
                    WorkPhoneNumbers = UtilJson.AsStringList(jsonNode, "workPhoneNumbers"),
                    OtherPhoneNumbers = UtilJson.AsStringList(jsonNode, "otherPhoneNumbers"),
                    JobTitle = UtilJson.AsString(jsonNode, "jobTitle"),
                    EMail = UtilJson.AsString(jsonNode, "eMail"),
                    Tags = UtilJson.AsStringList(jsonNode, "tags"),
                    Custom1 = UtilJson.AsString(jsonNode, "custom1"),
                    Custom2 = UtilJson.AsString(jsonNode, "custom2")
                };
                return directoryContact;
            }
            catch { }
            // Reached only when a field read throws; the partly built contact is discarded.
            return null;
        }
    }
}
