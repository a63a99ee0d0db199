/*
 * A named item with a numeric id, an enabled flag, a service name and related links.
 */
using Newtonsoft.Json;

namespace Dratanor.SS.InsightVM.Model
{
    public class Resource
    {
        [JsonProperty("enabled")] public bool Enabled { get; set; }

        [JsonProperty("id")] public int Id { get; set; }

        [JsonProperty("links")] public Link[] Links { get; set; }

        [JsonProperty("name")] public string Name { get; set; }

        [JsonProperty("service")] public string Service { get; set; }
    }
}
