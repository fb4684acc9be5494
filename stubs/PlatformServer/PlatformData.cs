// Stand-in of the platform server (DESIGN.md section 5): its data file, data.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Norsalor.Stubs.PlatformServer
{
    public sealed class PlatformData
    {
        [JsonPropertyName("applications")]
        public List<ApplicationEntry> Applications { get; set; } = new List<ApplicationEntry>();

        [JsonPropertyName("companies")]
        public List<CompanyEntry> Companies { get; set; } = new List<CompanyEntry>();

        [JsonPropertyName("users")]
        public List<UserEntry> Users { get; set; } = new List<UserEntry>();

        public static PlatformData Load(string path)
        {
            return JsonSerializer.Deserialize<PlatformData>(File.ReadAllText(path));
        }

        /// <summary>
        /// A user by id, login e-mail or bare jid.
        /// </summary>
        public UserEntry FindUser(string key)
        {
            return Users.FirstOrDefault(u => u.Id == key
                || string.Equals(u.LoginEmail, key, StringComparison.OrdinalIgnoreCase)
                || string.Equals(u.JidIm, key, StringComparison.OrdinalIgnoreCase));
        }
    }

    public sealed class ApplicationEntry
    {
        [JsonPropertyName("appId")]
        public string AppId { get; set; }

        [JsonPropertyName("appSecret")]
        public string AppSecret { get; set; }
    }

    public sealed class CompanyEntry
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("customData")]
        public JsonObject CustomData { get; set; } = new JsonObject();
    }

    public sealed class UserEntry
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("loginEmail")]
        public string LoginEmail { get; set; }

        [JsonPropertyName("password")]
        public string Password { get; set; }

        [JsonPropertyName("firstName")]
        public string FirstName { get; set; }

        [JsonPropertyName("lastName")]
        public string LastName { get; set; }

        [JsonPropertyName("companyId")]
        public string CompanyId { get; set; }

        /// <summary>
        /// The bare jid, node@domain: the node is the XMPP user name.
        /// </summary>
        [JsonPropertyName("jid_im")]
        public string JidIm { get; set; }

        [JsonPropertyName("jid_password")]
        public string JidPassword { get; set; }

        [JsonPropertyName("tokens")]
        public List<string> Tokens { get; set; } = new List<string>();
    }
}
