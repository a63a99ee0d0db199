/*
 * Single entry point for sending a request and reading its body.
 */
namespace Dratanor.SS.InsightVM.Client
{
    public interface IApiClient
    {
        Task<string> MakeApiCall(string apiUrl, HttpMethod method, Constants.AuthorizationScheme scheme,
            string data = "");
    }
}
