namespace Dratanor.SS.InsightVM
{
    /// <summary>
    ///     Holds constant values used across the application.
    /// </summary>
    public static class Constants
    {
        // Grant type is used in the token request and specifies the OAuth2 grant type being used.
        public const string SS_GrantType = "password";

        // Endpoint for accessing secret details in Secret Server. Secrets are sensitive information.
        public const string SS_Secret_Endpoint = "/api/v1/secrets";

        // Endpoint for obtaining an OAuth2 token from Secret Server, required for authenticated requests.
        public const string SS_Token_Endpoint = "/oauth2/token";

        // Endpoint for shared credentials in InsightVM.
        public const string IV_Credential_Endpoint = "/api/3/shared_credentials";

        // Endpoint for shared credentials within a specific site in InsightVM.
        public const string IV_Site_Credential_Endpoint = "/api/3/sites/{0}/shared_credentials";

        // Defines the authorization schemes supported.
        public enum AuthorizationScheme
        {
            /// <summary>
            /// The enum name is used verbatim as the scheme in the Authorization header, so
            /// renaming a member changes what is sent.
            /// </summary>
            Basic,
            Bearer,
            /// <summary>
            /// Declared but rejected by ConfigureAuthorization.
            /// </summary>
            None
        }
    }
}
