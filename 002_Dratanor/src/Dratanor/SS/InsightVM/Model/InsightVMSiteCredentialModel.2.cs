using Newtonsoft.Json;

namespace Dratanor.SS.InsightVM.Model
{
    /// <summary>
    /// Page of shared credentials returned for a site: the resources plus navigation links.
    /// </summary>
    public class InsightVMSiteCredentialModel
    {
        [JsonProperty("links")] public Link[] Links { get; set; }

        [JsonProperty("resources")] public Resource[] Resources { get; set; }
    }
}
