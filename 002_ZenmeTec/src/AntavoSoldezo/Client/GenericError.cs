/*
 * Error body fields read from a failed API reply: a status string and a reason.
 */
using Newtonsoft.Json;

namespace ZenmeTec.AntavoSoldezo.Client
{
    public class GenericError
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }
    }
}
