using Newtonsoft.Json;

namespace Dratanor.Authentication.Model
{
    /// <summary>
    /// OAuth2 token response, read from the client-credentials grant and from the advance step.
    /// </summary>
    public class OAuthTokens
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        /// <summary>
        /// Lifetime of the token in seconds.
        /// </summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
    }
}
