/*
 * Contract for detecting a server's login type and authenticating against it.
 */
using Dratanor.Authentication.Model;
using System.Threading.Tasks;

namespace Dratanor.Authentication
{
    public interface IAuthenticationService
    {
        Task<AuthenticationModel> AuthenticateAsync(AuthenticationModel authModel);
    }
}
