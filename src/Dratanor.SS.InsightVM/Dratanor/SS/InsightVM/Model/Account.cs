/*
 * Carries one account's credential fields, each bound by Newtonsoft.Json to the camelCase JSON key
 * in its attribute. Secrets such as passwords, hashes and keys are plain strings, and the class is
 * partial.
 */
using Newtonsoft.Json;

namespace Dratanor.SS.InsightVM.Model
{
    public partial class Account
    {
        [JsonProperty("authenticationType")]
        public string AuthenticationType { get; set; }

        [JsonProperty("communityName")]
        public string CommunityName { get; set; }

        [JsonProperty("database")]
        public string Database { get; set; }

        [JsonProperty("domain")]
        public string Domain { get; set; }

        /// <summary>
        /// As a non-nullable bool, a missing key deserializes as false, and false is still written
        /// out when serializing.
        /// </summary>
        [JsonProperty("enumerateSids")]
        public bool EnumerateSids { get; set; }

        /// <summary>
        /// The JSON key spells "ID" in capitals, unlike the property name, so the attribute is what
        /// keeps the two matched.
        /// </summary>
        [JsonProperty("notesIDPassword")]
        public string NotesIdPassword { get; set; }

        [JsonProperty("ntlmHash")]
        public string NtlmHash { get; set; }

        [JsonProperty("oracleListenerPassword")]
        public string OracleListenerPassword { get; set; }

        /// <summary>
        /// Unset strings stay null and are written as JSON null under Newtonsoft's default null
        /// handling.
        /// </summary>
        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("pemKey")]
        public string PemKey { get; set; }

        [JsonProperty("permissionElevation")]
        public string PermissionElevation { get; set; }

        [JsonProperty("permissionElevationPassword")]
        public string PermissionElevationPassword { get; set; }

        [JsonProperty("permissionElevationUsername")]
        public string PermissionElevationUsername { get; set; }

        [JsonProperty("privacyPassword")]
        public string PrivacyPassword { get; set; }

        [JsonProperty("privacyType")]
        public string PrivacyType { get; set; }

        [JsonProperty("privateKeyPassword")]
        public string PrivateKeyPassword { get; set; }

        [JsonProperty("realm")]
        public string Realm { get; set; }

        [JsonProperty("service")]
        public string Service { get; set; }

        [JsonProperty("serviceName")]
        public string ServiceName { get; set; }

        [JsonProperty("sid")]
        public string Sid { get; set; }

        /// <summary>
        /// Like EnumerateSids, this defaults to false when the key is absent.
        /// </summary>
        [JsonProperty("useWindowsAuthentication")]
        public bool UseWindowsAuthentication { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }
    }
}
