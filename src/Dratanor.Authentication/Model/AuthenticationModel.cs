/*
 * Carries login input in and results out: callers set UserName, Password, ServerURL and
 * IsServiceUser, and failures return only Error.
 */
using System;

namespace Dratanor.Authentication.Model
{
    public class AuthenticationModel
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string ServerURL { get; set; }
        public string Token { get; set; }
        public DateTime TokenExpiration { get; set; }
        public bool IsPlatformLogin { get; set; }
        public string Error { get; set; }
        public string VaultURL { get; set; }
        public string VaultType { get; set; }
        public bool IsServiceUser { get; set; }
    }
}
