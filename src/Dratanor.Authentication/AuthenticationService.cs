/*
 * Works out whether a server is an on-premise or a platform install by probing its health
 * endpoints, then signs the user in. AuthenticationService tries the on-premise URL first and the
 * platform URL second. An on-premise hit only sets IsPlatformLogin to false and returns the
 * caller's model. On a platform hit, service users get a client-credentials token through
 * PlatformLogin. Other users go through PlatformLogin's chain of calls: start authentication,
 * answer the password challenge, then list vaults with the bearer token. Both classes use one
 * HttpClient, and failures come back as a new AuthenticationModel with Error set.
 */
using Dratanor.Authentication.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Dratanor.Authentication
{
    /// <summary>
    /// Holds no state apart from the injected client. Each call updates the model it was given and
    /// returns it, or returns a new model if an error occurs.
    /// </summary>
    public class AuthenticationService : IAuthenticationService
    {
        private readonly HttpClient _httpClient;

        public AuthenticationService(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<AuthenticationModel> AuthenticateAsync(AuthenticationModel authModel)
        {
            // Check healthcheck URL for Platform
            string platformHealthCheckUrl = authModel.ServerURL.TrimEnd('/') + "/health";
            // TrimEnd removes every trailing slash, so "server/" and "server" both yield
            // "server/api/v1/healthcheck".
            string onPremiseHealthCheckUrl = authModel.ServerURL.TrimEnd('/') + "/api/v1/healthcheck";

            // Check on-premise healthcheck
            if (await CheckJsonResponseAsync(onPremiseHealthCheckUrl))
            {
                // The on-premise probe runs first, so a server that passes it is treated as
                // on-premise and the platform endpoint is never probed.
                authModel.IsPlatformLogin = false;
            }
            // Check platform healthcheck
            else if (await CheckJsonResponseAsync(platformHealthCheckUrl))
            {
                authModel.IsPlatformLogin = true;
                // Service users skip the challenge exchange and the vault lookup: only Token and
                // TokenExpiration are set.
                if (authModel.IsServiceUser)
                {
                    var platformLogin = new PlatformLogin(_httpClient);
                    HttpResponseMessage oAuthResponse = await platformLogin.CheckServiceUserResponseAsync(authModel);

                    if (oAuthResponse.IsSuccessStatusCode)
                    {
                        OAuthTokens? oAuthTokens = JsonConvert.DeserializeObject<OAuthTokens>(await oAuthResponse.Content.ReadAsStringAsync());

                        // A success status alone is not enough; the body must deserialize to
                        // tokens with a non-null AccessToken.
                        if (oAuthTokens == null || oAuthTokens.AccessToken == null)
                        {
                            var errResponse = new AuthenticationModel
                            {
                                Error = $"Unable to authenticate user {authModel.UserName} on server {authModel.ServerURL}"
                            };
                            authModel = errResponse;
                            return errResponse;
                        }

                        authModel.Token = oAuthTokens.AccessToken;
                        // ExpiresIn counts seconds from now, so 3600 sets an expiry one hour after
                        // the current UTC time.
                        authModel.TokenExpiration = DateTime.UtcNow.AddSeconds(oAuthTokens.ExpiresIn);
                        return authModel;
                    }
                    else
                    {
                        // A rejected token request replaces the caller's model and falls through
                        // to the final return with only Error set.
                        authModel = new AuthenticationModel
                        {
                            Error = $"Unable to authenticate user {authModel.UserName} on server {authModel.ServerURL}"
                        };
                    }
                }
                else
                {
                    var platformLogin = new PlatformLogin(_httpClient);
                    // Errors on this path come back with IsPlatformLogin set to true, and thrown
                    // exceptions come back wrapped.
                    return await platformLogin.PlatformAuthentication(authModel);
                }
            }
            // Invalid URL
            else 
            { 
                // Neither probe passed: the server was reachable but returned another error
                // status, returned an empty body, or did not report itself healthy.
                authModel = new AuthenticationModel
                {
                    Error = $"Invalid Server URL {authModel.ServerURL}"
                };
            }

            return authModel;
        }

        /// <summary>
        /// 401 and 403 count as a live server without reading the body, and any other error status
        /// counts as not live. A success body must deserialize with Healthy true, or contain the
        /// text "Healthy" if it is not JSON.
        /// </summary>
        private async Task<bool> CheckJsonResponseAsync(string url)
        {
            // Transport failures are not caught here and propagate out of AuthenticateAsync.
            HttpResponseMessage response = await _httpClient.GetAsync(url);
            
            if (!response.IsSuccessStatusCode)
            {
                // if unauthorized or forbidden then url is valid
                if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized || response.StatusCode == System.Net.HttpStatusCode.Forbidden)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // Read and parse the response content
            var content = await response.Content.ReadAsStringAsync();
            if (!string.IsNullOrEmpty(content))
            {
                try
                {
                    var healthModel = JsonConvert.DeserializeObject<ServerResponseModel>(content);
                    // Valid JSON without a Healthy field, or the literal null, gives false. For
                    // example, {"Healthy":true} gives true and {"status":"ok"} gives false.
                    return healthModel?.Healthy ?? false;
                }
                catch (Exception ex) when (ex is JsonReaderException || ex is JsonSerializationException)
                {
                    // If the content is not valid JSON, look for the healthy marker in the raw text
                    return content.Contains("Healthy");
                }
            }

            // Reached only for a success response with an empty body.
            return false;
        }
    }

    /// <summary>
    /// Created per call in AuthenticateAsync with the service's client, so header changes made here
    /// affect that shared client.
    /// </summary>
    internal class PlatformLogin
    {
        private readonly HttpClient _httpClient;

        public PlatformLogin(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }
        /// <summary>
        /// Runs StartAuthentication, AdvanceAuthentication and GetVaults in order and stops at the
        /// first error status or unusable body; raw server error bodies become Error. On success
        /// the caller's model also receives Token, TokenExpiration, VaultURL and VaultType.
        /// </summary>
        internal async Task<AuthenticationModel> PlatformAuthentication(AuthenticationModel authModel)
        {
            try
            {
                var saResponse = await StartAuthentication(authModel.ServerURL, authModel.UserName);
                string errorResponse = string.Empty;

                if (!saResponse.IsSuccessStatusCode)
                {
                    errorResponse = await saResponse.Content.ReadAsStringAsync();

                    return HandleErrorResponse(errorResponse);
                }

                var startAuth = JsonConvert.DeserializeObject<StartAuthResponse>(await saResponse.Content.ReadAsStringAsync());

                // Success set to false in a 2xx body is still a failure.
                if (startAuth == null || !startAuth.Success)
                {
                    return HandleErrorResponse($"Unable to authenticate user {authModel.UserName} on server {authModel.ServerURL}");
                }

                // Reads the session, the tenant and the challenge list from startAuth, so it can
                // only follow a successful start.
                var aaResponse = await AdvanceAuthentication(startAuth, authModel);

                if (!aaResponse.IsSuccessStatusCode)
                {
                    errorResponse = await aaResponse.Content.ReadAsStringAsync();

                    return HandleErrorResponse(errorResponse);

                }

                var advanceAuth = JsonConvert.DeserializeObject<AdvanceAuthResponse>(await aaResponse.Content.ReadAsStringAsync());

                if (advanceAuth == null || !advanceAuth.Success)
                {
                    return HandleErrorResponse($"Unable to advance authentication for user {authModel.UserName} on server {authModel.ServerURL}");
                }
                authModel.Token = advanceAuth.Result.OAuthTokens.AccessToken;
                authModel.TokenExpiration = DateTime.UtcNow.AddSeconds(advanceAuth.Result.OAuthTokens.ExpiresIn);

                // Token must be set before this call, because GetVaults sends it as the bearer
                // credential.
                var vaultsResponse = await GetVaults(authModel, authModel.Token);
                if (!vaultsResponse.IsSuccessStatusCode)
                {
                    errorResponse = await vaultsResponse.Content.ReadAsStringAsync();

                    return HandleErrorResponse(errorResponse);
                }

                var vaultsResponseModel = JsonConvert.DeserializeObject<VaultsResponseModel>(await vaultsResponse.Content.ReadAsStringAsync());

                if (vaultsResponseModel == null)
                {
                    return HandleErrorResponse($"Unable to fetch vaults from server {authModel.ServerURL}");
                }

                // Picks the first vault that is both default and active; if none matches, the
                // result is the same error as an empty response.
                var vault = vaultsResponseModel.Vaults.Find(x => x.IsDefault && x.IsActive);

                if (vault != null)
                {
                    authModel.VaultURL = vault.Connection.Url;
                    authModel.VaultType = vault.Type;
                }
                else
                {
                    return HandleErrorResponse($"Unable to fetch vaults from server {authModel.ServerURL}");
                }


                return authModel;
            }
            catch (Exception ex)
            {
                // Any thrown exception, including network and JSON failures, is rethrown with the
                // original message added, and the original is kept as InnerException.
                throw new Exception($"Error occured in PlatformAuthentication:\n{ ex.Message }", ex);
            }
        }
        /// <summary>
        /// Error results also carry IsPlatformLogin set to true; every other field keeps its
        /// default.
        /// </summary>
        private AuthenticationModel HandleErrorResponse(string errorMessage)
        {
            return new AuthenticationModel
            {
                Error = errorMessage,
                IsPlatformLogin = true
            };
        }

        /// <summary>
        /// When Success is true, the response supplies the session, the tenant and the challenges
        /// that AdvanceAuthentication sends back.
        /// </summary>
        private async Task<HttpResponseMessage> StartAuthentication(string serverUrl, string userName)
        {
            string url = serverUrl.TrimEnd('/') + "/identity/Security/StartAuthentication";

            var reqBody = new
            {
                User = userName,
                Version = "1.0"
            };

            string serializedData = JsonConvert.SerializeObject(reqBody);
            // Clears any default headers left on the shared client.
            _httpClient.DefaultRequestHeaders.Clear();

            var request = new StringContent(serializedData, Encoding.UTF8, "application/json");
            return await _httpClient.PostAsync(url, request);
        }

        private async Task<HttpResponseMessage> AdvanceAuthentication(StartAuthResponse saResponse, AuthenticationModel authModel)
        {
            string url = authModel.ServerURL.TrimEnd('/') + "/identity/Security/AdvanceAuthentication";

            // MechanismId comes from the first mechanism, across all challenges, whose
            // PromptSelectMech is exactly "Password". If none matches it stays null, and
            // Json.NET's default settings write it as null.
            var reqBody = new
            {
                Answer = authModel.Password,
                MechanismId = saResponse.Result.Challenges.SelectMany(c => c.Mechanisms)
                .Where(m => m.PromptSelectMech == "Password")
                .Select(m => m.MechanismId)
                .FirstOrDefault(),
                Action = "Answer",
                SessionId = saResponse.Result.SessionId,
                TenantId = saResponse.Result.TenantId
            };

            string serializedData = JsonConvert.SerializeObject(reqBody);
            _httpClient.DefaultRequestHeaders.Clear();

            var request = new StringContent(serializedData, Encoding.UTF8, "application/json");
            return await _httpClient.PostAsync(url, request);
        }

        private async Task<HttpResponseMessage> GetVaults(AuthenticationModel authModel, string token)
        {
            string url = authModel.ServerURL.TrimEnd('/') + "/vaultbroker/api/vaults";

            _httpClient.DefaultRequestHeaders.Clear();
            // The bearer header goes on this request only, so it does not stay on the shared client.
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Add("Authorization", $"bearer {token}");

            return await _httpClient.SendAsync(request);
        }

        /// <summary>
        /// Client-credentials grant: UserName and Password are sent as client_id and client_secret
        /// in a form-encoded body. The raw response is returned for AuthenticateAsync to check.
        /// </summary>
        internal async Task<HttpResponseMessage> CheckServiceUserResponseAsync(AuthenticationModel authModel)
        {
            string url = authModel.ServerURL.TrimEnd('/') + "/identity/api/oauth2/token/xpmplatform";

            var requestObject = new Dictionary<string, string>
            {
                { "grant_type", "client_credentials" },
                { "scope", "xpmheadless" },
                { "client_id", authModel.UserName },
                { "client_secret", authModel.Password }
            };

            var request =  new FormUrlEncodedContent(requestObject);
            _httpClient.DefaultRequestHeaders.Clear();

            return await _httpClient.PostAsync(url, request);
        }
    }
}
