/*
 * Holds one order's data for JSON: the order Guid and number, accrued bonuses, the membership
 * number, the customer's balances, and the loyalty and top-up requests, each under the camelCase
 * key named in its JsonProperty attribute.
 */
using System;
using Get.Front.TalreRex.Data.Dto.HttpRequests;
using Get.Front.TalreRex.Data.Dto.HttpResponses;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Get.Front.TalreRex.Data.Dto.Core
{
    public class CustomData
    {
        [JsonProperty("orderId")]
        public Guid OrderId { get; set; }
        [JsonProperty("orderNumber")]
        public int OrderNumber { get; set; }
        [JsonProperty("accruedBonuses")]
        public decimal AccruedBonuses { get; set; }
        [JsonProperty("membershipNo")]
        public string MembershipNo { get; set; }
        [JsonProperty("customer")]
        public GetCustomerByMemberShipNumberResponse Customer { get; set; }
        /// <summary>
        /// The nested requests keep their own PascalCase keys inside these camelCase keys.
        /// </summary>
        [JsonProperty("consumerLoyaltyRequest")]
        public ConsumerLoyaltyRequest ConsumerLoyaltyRequest { get; set; }
        [JsonProperty("consumeTopupRequest")]
        public ConsumerTopupRequest ConsumeTopupRequest { get; set; }
    }
}
