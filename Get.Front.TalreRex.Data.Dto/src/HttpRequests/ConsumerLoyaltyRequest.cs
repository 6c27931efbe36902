/*
 * Request body with a loyalty reward value for a membership number, plus a reference number and
 * free-text remarks; JSON keys match the property names.
 */
using Newtonsoft.Json;

namespace Get.Front.TalreRex.Data.Dto.HttpRequests
{
    public class ConsumerLoyaltyRequest
    {
        [JsonProperty("MembershipNo")]
        public string MembershipNo { get; set; }

        [JsonProperty("ReferenceNo")]
        public string ReferenceNo { get; set; }

        [JsonProperty("RewardValue")]
        public decimal RewardValue { get; set; }
        [JsonProperty("Remarks")]
        public string Remarks { get; set; }
    }
}
