/*
 * Routes a request to the injected caller's matching verb method by the name of the HTTP method,
 * so callers use one entry point for GET, POST and PUT. Results, including null on failure, pass
 * through unchanged.
 */
namespace Dratanor.SS.InsightVM.Client
{
    class ApiClient : IApiClient
    {
        private readonly HttpHelper.IApiCaller apiCaller;

        public ApiClient(HttpHelper.IApiCaller apiCaller)
        {
            this.apiCaller = apiCaller;
        }

        public async Task<string> MakeApiCall(string apiUrl, HttpMethod method, Constants.AuthorizationScheme scheme, string data = "")
        {
            // ToUpper makes the match case-insensitive, so a method named "get" still reaches Get.
            switch (method.Method.ToUpper())
            {
                case "GET":
                    return await Get(apiUrl, scheme);

                case "POST":
                    return await Post(apiUrl, scheme, data);

                case "PUT":
                    return await Put(apiUrl, scheme, data);

                // Any other verb, such as DELETE or PATCH, is only logged and gives null, the same
                // value callers get for a failed request.
                default:
                    Console.WriteLine("Invalid HTTP method.");
                    return null;
            }
        }

        private async Task<string> Get(string apiUrl, Constants.AuthorizationScheme scheme)
        {
            return await apiCaller.Get(apiUrl, scheme);
        }

        private async Task<string> Post(string apiUrl, Constants.AuthorizationScheme scheme, string data)
        {
            return await apiCaller.Post(apiUrl, scheme, data);
        }

        private async Task<string> Put(string apiUrl, Constants.AuthorizationScheme scheme, string data)
        {
            return await apiCaller.Put(apiUrl, scheme, data);
        }
    }
}
