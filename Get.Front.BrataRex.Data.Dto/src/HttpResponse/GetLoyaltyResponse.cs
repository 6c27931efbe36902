/*
 * Loyalty account data for one customer; CustomData inherits these fields.
 */
using Newtonsoft.Json;

namespace Get.Front.BrataRex.Data.Dto.HttpResponse
{
    public class GetLoyaltyResponse
    {
        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonProperty("mobile")]
        public string Mobile { get; set; }

        /// <summary>
        /// The bonus balance is a whole number.
        /// </summary>
        [JsonProperty("bonus_balance")]
        public int BonusBalance { get; set; }
    }
}
