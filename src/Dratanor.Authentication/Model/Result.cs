/*
 * Session, tenant and challenge list for a login in progress, together with client hints and
 * summary text, bound by property name.
 */
using System;
using System.Collections.Generic;

namespace Dratanor.Authentication.Model
{
    public class Result
    {
        public ClientHints ClientHints { get; set; }

        public string Version { get; set; }

        public string SessionId { get; set; }

        public bool AllowLoginMfaCache { get; set; }

        public List<Challenge> Challenges { get; set; }

        public string Summary { get; set; }

        public string TenantId { get; set; }
    }
}
