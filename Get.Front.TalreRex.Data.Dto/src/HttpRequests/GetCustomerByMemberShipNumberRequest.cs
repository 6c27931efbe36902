/*
 * Request body holding only a membership number under the MembershipNo key.
 */
using Newtonsoft.Json;

namespace Get.Front.TalreRex.Data.Dto.HttpRequests
{
    public class GetCustomerByMemberShipNumberRequest
    {
        [JsonProperty("MembershipNo")]
        public string MembershipNo { get; set; }
    }
}
