/*
 * Login hints bound by property name; the login flow shown here reads none of them.
 */
namespace Dratanor.Authentication.Model
{
    public class ClientHints
    {
        public bool PersistDefault { get; set; }
        public bool AllowPersist { get; set; }
        public bool AllowForgotPassword { get; set; }
        public string StartingPoint { get; set; }
        public string RequestedUsername { get; set; }
    }
}
