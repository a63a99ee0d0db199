/*
 * Contract for sending authorized requests and obtaining tokens. Every string-returning method
 * returns null on failure.
 */
using Dratanor.Authentication.Model;

namespace Dratanor.SS.InsightVM.HttpHelper
{
    public interface IApiCaller
    {
        Task<string> Get(string apiUrl, Constants.AuthorizationScheme scheme);
        Task<string> Post(string apiUrl, Constants.AuthorizationScheme scheme, string data);
        Task<string> Put(string apiUrl, Constants.AuthorizationScheme scheme, string data);
        /// <summary>
        /// Returns the token value, or null on any failure.
        /// </summary>
        Task<string> GetToken(Uri url, string userName, string grantType, string password, string domain);
        Task<AuthenticationModel> CheckServerDetails(string userName, string password);
    }
}
