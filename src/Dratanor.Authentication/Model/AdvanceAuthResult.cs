/*
 * Holds user, directory and token details from an authentication result, bound by property name.
 * OAuthTokens supplies the access token and its lifetime in seconds.
 */
namespace Dratanor.Authentication.Model
{
    public class AdvanceAuthResult
    {
        public string AuthLevel { get; set; }

        public string DisplayName { get; set; }

        public OAuthTokens OAuthTokens { get; set; }

        public string UserId { get; set; }

        public string EmailAddress { get; set; }

        public string UserDirectory { get; set; }

        public string StartingPoint { get; set; }

        public string PodFqdn { get; set; }

        public string User { get; set; }

        public string CustomerID { get; set; }

        public string SystemID { get; set; }

        public string SourceDsType { get; set; }

        public string Summary { get; set; }
    }
}
