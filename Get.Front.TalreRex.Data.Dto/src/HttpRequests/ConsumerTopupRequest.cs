/*
 * Request body with a top-up amount for a membership number and reference; JSON keys match the
 * property names.
 */
using Newtonsoft.Json;

namespace Get.Front.TalreRex.Data.Dto.HttpRequests
{
    public class ConsumerTopupRequest
    {
        [JsonProperty("MembershipNo")]
        public string MembershipNo { get; set; }

        [JsonProperty("ReferenceNo")]
        public string ReferenceNo { get; set; }

        [JsonProperty("TopupAmount")]
        public decimal TopupAmount { get; set; }
    }
}
