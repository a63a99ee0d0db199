/*
 * A reference with its target address and relation name.
 */
using Newtonsoft.Json;

namespace Dratanor.SS.InsightVM.Model
{
    public class Link
    {
        [JsonProperty("href")] public Uri Href { get; set; }

        [JsonProperty("rel")] public string Rel { get; set; }
    }
}
