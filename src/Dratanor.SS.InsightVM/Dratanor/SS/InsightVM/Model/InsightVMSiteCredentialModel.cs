/*
 * Describes the site credential listing. The site sync reads only the Id of each entry in
 * Resources and ignores Links and Page, so only the credentials in the one fetched response are
 * processed.
 */
using Newtonsoft.Json;
using System;

namespace Dratanor.SS.InsightVM.Model
{
    public class InsightVMSiteCredentialModel
    {
        [JsonProperty("links")]
        public LinkModel[] Links { get; set; }

        [JsonProperty("page")]
        public Page Page { get; set; }

        /// <summary>
        /// Null when the response has no resources, and the site's processing then fails into its
        /// catch.
        /// </summary>
        [JsonProperty("resources")]
        public InsightVMSecretModel[] Resources { get; set; }
    }

    public class LinkModel
    {
        [JsonProperty("href")]
        public Uri Href { get; set; }

        [JsonProperty("rel")]
        public string Rel { get; set; }
    }
    public partial class Account
    {
        [JsonProperty("authType")]
        public string AuthType { get; set; }

        [JsonProperty("claim")]
        public string Claim { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("privilegeClaim")]
        public string PrivilegeClaim { get; set; }

        [JsonProperty("privilegeElevation")]
        public string PrivilegeElevation { get; set; }
    }

    /// <summary>
    /// The paging counters are deserialized but not consulted.
    /// </summary>
    public class Page
    {
        [JsonProperty("number")]
        public long Number { get; set; }

        [JsonProperty("size")]
        public long Size { get; set; }

        [JsonProperty("totalPages")]
        public long TotalPages { get; set; }

        [JsonProperty("totalResources")]
        public long TotalResources { get; set; }
    }
}
