/*
 * Customer profile record with name, numeric id, membership number, gender, contact details and
 * plan description, under PascalCase keys.
 */
using Newtonsoft.Json;

namespace Get.Front.TalreRex.Data.Dto.HttpResponses
{
    public class GetCustomerResponse
    {
        [JsonProperty("FirstName")]
        public string FirstName { get; set; }

        [JsonProperty("LastName")]
        public string LastName { get; set; }

        /// <summary>
        /// CustomerId is a plain int, so a missing key leaves it at 0, while missing string fields
        /// stay null.
        /// </summary>
        [JsonProperty("CustomerId")]
        public int CustomerId { get; set; }
        [JsonProperty("MembershipNumber")]
        public string MembershipNumber { get; set; }
        [JsonProperty("Gender")]
        public string Gender { get; set; }
        [JsonProperty("MobileNo")]
        public string MobileNo { get; set; }
        [JsonProperty("Email")]
        public string Email { get; set; }
        [JsonProperty("PlanDescription")]
        public string PlanDescription { get; set; }
    }
}
