/*
 * Vault list response, mapped from camelCase JSON names through JsonProperty. PlatformLogin picks
 * the first vault that is both default and active, then copies its connection URL and its type
 * into the login result.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dratanor.Authentication.Model
{
    public class Connection
    {
        [JsonProperty("url")]
        public string Url { get; set; }
        [JsonProperty("oAuthProfileId")]
        public string OAuthProfileId { get; set; }
    }

    /// <summary>
    /// A vault known to the broker; the default active one is chosen.
    /// </summary>
    public class Vault
    {
        [JsonProperty("isDefault")]
        public bool IsDefault { get; set; }
        [JsonProperty("isActive")]
        public bool IsActive { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("connection")]
        public Connection Connection { get; set; }
    }

    public class VaultsResponseModel
    {
        [JsonProperty("vaults")]
        public List<Vault> Vaults { get; set; }
    }
}
