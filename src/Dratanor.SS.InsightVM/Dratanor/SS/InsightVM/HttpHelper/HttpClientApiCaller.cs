/*
 * Sends JSON GET, POST and PUT requests and form-encoded token requests through one shared
 * HttpClient, and returns the response body as a string. Each verb method sets the client's
 * default Authorization header from the chosen scheme, sends the request, then passes the response
 * to HandleResponse. Exceptions are caught, written to the console and turned into null, so
 * callers get null for every kind of failure. Headers live on the shared client, so GetToken's
 * Clear also removes any Authorization header, and the next verb call sets it again.
 */
using Dratanor.SS.InsightVM.Model;
using System.Text;
using Dratanor.Authentication;
using Dratanor.Authentication.Model;

namespace Dratanor.SS.InsightVM.HttpHelper
{
    public class HttpClientApiCaller : IApiCaller
    {
        private readonly HttpClient _httpClient;
        private readonly AppSettings _appSetting;
        private readonly IAuthenticationService _authService;

        public HttpClientApiCaller(AppSettings appSetting, IAuthenticationService authService,
            HttpClient httpClient)
        {
            _appSetting = appSetting;
            _authService = authService;
            _httpClient = httpClient;
        }

        /// <summary>
        /// The header is set on the shared client rather than on this request, so it stays in place
        /// for every later request until it is replaced or cleared.
        /// </summary>
        public async Task<string> Get(string apiUrl, Constants.AuthorizationScheme scheme)
        {
            try
            {
                ConfigureAuthorization(scheme);

                var response = await _httpClient.GetAsync(apiUrl);

                string result = await HandleResponse(response);

                return result;
            }
            catch (Exception e)
            {
                Console.WriteLine("An error occurred: " + e.Message);
                return null;
            }
        }

        public async Task<string> Post(string apiUrl, Constants.AuthorizationScheme scheme, string data)
        {
            try
            {
                ConfigureAuthorization(scheme);

                // The body is sent as UTF-8 with an application/json content type, so data must
                // already be serialized JSON.
                var content = new StringContent(data, Encoding.UTF8, "application/json");

                var response = await _httpClient.PostAsync(apiUrl, content);

                string result = await HandleResponse(response);

                return result;
            }
            catch (Exception e)
            {
                Console.WriteLine("An error occurred: " + e.Message);
                return null;
            }
        }

        public async Task<string> Put(string apiUrl, Constants.AuthorizationScheme scheme, string data)
        {
            try
            {
                ConfigureAuthorization(scheme);

                var content = new StringContent(data, Encoding.UTF8, "application/json");

                var response = await _httpClient.PutAsync(apiUrl, content);

                string result = await HandleResponse(response);

                return result;
            }
            catch (Exception e)
            {
                Console.WriteLine("An error occurred: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads the body only for 2xx statuses. Any other status is logged and gives null, so an
        /// empty success body ("") and a failure (null) can still be told apart.
        /// </summary>
        private async Task<string> HandleResponse(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
            {
                // API request successful
                string result = await response.Content.ReadAsStringAsync();
                return result;
            }
            else
            {
                // API request failed
                Console.WriteLine($"API request failed with status code: {response.StatusCode}");
                return null;
            }
        }

        /// <summary>
        /// Posts the four credential fields as form data and returns the token value taken from the
        /// JSON reply. It returns null if the request fails, the body is empty, or the body
        /// deserializes to null.
        /// </summary>
        public async Task<string> GetToken(Uri url, string userName, string grantType, string password, string domain)
        {
            try
            {
                var keyValuePairs = new Dictionary<string, string>
                {
                    { "username", userName },
                    { "domain", domain },
                    { "grant_type", grantType },
                    { "password", password }
                };

                // Clearing drops both Accept and any Authorization left by an earlier call, so the
                // token request goes out with only the Accept header added next.
                _httpClient.DefaultRequestHeaders.Clear();
                _httpClient.DefaultRequestHeaders.Accept.Add(new
                    System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                var response = await _httpClient.PostAsync(url, new FormUrlEncodedContent(keyValuePairs));

                var responseContent = await HandleResponse(response);

                if (!string.IsNullOrEmpty(responseContent))
                {
                    var token = Newtonsoft.Json.JsonConvert.DeserializeObject<SecretServer.Model.SecretServerToken>
                        (responseContent);
                    if (token != null)
                    {
                        return token.TokenValue;
                    }
                }

                return null;
            }
            catch (Exception e)
            {
                Console.WriteLine("An error occurred: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Basic encodes Program.IV_UserName and Program.IV_Password joined by a colon as ASCII,
        /// then Base64. For example, "user:pass" becomes "dXNlcjpwYXNz". Bearer sends whatever
        /// Program.SS_Token holds at call time. The scheme name comes from the enum's ToString,
        /// which gives "Basic" or "Bearer".
        /// </summary>
        private void ConfigureAuthorization(Constants.AuthorizationScheme scheme)
        {
            switch (scheme)
            {
                case Constants.AuthorizationScheme.Basic:

                    var base64Credentials =
                        Convert.ToBase64String(
                            System.Text.Encoding.ASCII.GetBytes(Program.IV_UserName + ":" + Program.IV_Password));

                    _httpClient.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue(Constants.AuthorizationScheme.Basic.ToString(),
                            base64Credentials);
                    break;

                case Constants.AuthorizationScheme.Bearer:

                    _httpClient.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue(Constants.AuthorizationScheme.Bearer.ToString(),
                            Program.SS_Token);
                    break;

                // None falls through to this throw. Inside Get, Post and Put the throw is caught,
                // so a None request is never sent and returns null.
                default:
                    throw new ArgumentOutOfRangeException(nameof(scheme), $"Unsupported authorization scheme: {scheme}");
            }
        }

        /// <summary>
        /// Uses the username and password given here, but the server URL always comes from
        /// settings.
        /// </summary>
        public async Task<AuthenticationModel> CheckServerDetails(string userName, string password)
        {
            var model = new AuthenticationModel()
            {
                UserName = userName,
                Password = password,
                ServerURL = _appSetting.SS_BaseUrl,
            };
            return await _authService.AuthenticateAsync(model);
        }
    }
}
