/*
 * Holds an OAuth token response; ExpiresTime has no JsonProperty, so it binds only to a member
 * named ExpiresTime, not to expires_in.
 */
using Newtonsoft.Json;
using System;

namespace SecretServer.Model
{
    public class SecretServerToken
    {
        [JsonProperty("access_token")]
        public string TokenValue { get; set; }
        [JsonProperty("token_type")]
        public string TokenType { get; set; }
        [JsonProperty("expires_in")]
        public string ExpiresIn { get; set; }
        public DateTime ExpiresTime { get; set; }
    }
}
