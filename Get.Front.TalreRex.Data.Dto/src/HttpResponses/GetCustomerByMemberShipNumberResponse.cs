/*
 * Balances for one member: loyalty points left, the value of one point, the loyalty reward amount
 * and the top-up balance, all held as decimal.
 */
using Newtonsoft.Json;

namespace Get.Front.TalreRex.Data.Dto.HttpResponses
{
    public class GetCustomerByMemberShipNumberResponse
    {
        [JsonProperty("LoyaltyPointRemaining")]
        public decimal LoyaltyPointRemaining { get; set; }

        [JsonProperty("ValueOfOneLoyaltyPoint")]
        public decimal ValueOfOneLoyaltyPoint { get; set; }

        [JsonProperty("LoyaltyRewardAmount")]
        public decimal LoyaltyRewardAmount { get; set; }

        [JsonProperty("TopupBalance")]
        public decimal TopupBalance { get; set; }
    }
}
