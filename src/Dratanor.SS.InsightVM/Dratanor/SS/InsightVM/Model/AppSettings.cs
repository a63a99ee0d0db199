/*
 * Holds the settings bound from the AppSettings section of appsettings.json, shared as one
 * instance, and the InsightVM credential payload that the sync reads and writes back.
 */
using Newtonsoft.Json;

namespace Dratanor.SS.InsightVM.Model
{
    public class AppSettings
    {
        public string SS_BaseUrl { get; set; }
        public string SS_UserName { get; set; }
        public string SS_Password { get; set; }
        public string SS_Domain { get; set; }
        /// <summary>
        /// Not read by the token call; it passes Constants.SS_GrantType.
        /// </summary>
        public string SS_GrantType { get; set; }
        /// <summary>
        /// Must be above zero, or the program stops before contacting any server.
        /// </summary>
        public int InsightVM_API_User_SecretId { get; set; }
        public string InsightVM_BaseUrl { get; set; }
        /// <summary>
        /// When empty, secrets are looked up at the root path as "\Name"; otherwise as
        /// "\Folder\Name".
        /// </summary>
        public string SS_FolderPath { get; set; }
        public bool SkipSSLVerification { get; set; }
        /// <summary>
        /// Base64 AES ciphertext of a JSON object whose first member's name is the user name and
        /// whose value is the password.
        /// </summary>
        public string AuthString { get; set; }
    }

    public class InsightVMSecretModel
    {
        [JsonProperty("account")]
        public Account Account { get; set; }        
        
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("hostRestriction")]
        public string HostRestriction { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("portRestriction")]
        public string PortRestriction { get; set; }

        [JsonProperty("siteAssignment")]
        public string SiteAssignment { get; set; }

        [JsonProperty("sites")]
        public long[] Sites { get; set; }
    }
}
