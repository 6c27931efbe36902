/*
 * Carries one membership number, read and written as JSON by Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Get.Front.TalreRex.Data.Dto.HttpRequests
{
    public class GetCustomerRequest
    {
        /// <summary>
        /// Keeps the JSON key fixed even if the property is renamed.
        /// </summary>
        [JsonProperty("MembershipNo")]
        public string MembershipNo { get; set; }
    }
}
