/*
 * Loyalty lookup body that carries only the customer's mobile number.
 */
using Newtonsoft.Json;

namespace Get.Front.BrataRex.Data.Dto.HttpRequest
{
    public class GetLoyaltyRequest
    {
        [JsonProperty("mobile")]
        public string Mobile { get; set; }
    }
}
