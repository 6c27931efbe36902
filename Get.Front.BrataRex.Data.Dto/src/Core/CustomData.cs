/*
 * Order status DTO for JSON via Newtonsoft: it inherits the loyalty fields (user id, mobile, bonus
 * balance) from GetLoyaltyResponse and adds the order's id, number, closed and sent flags,
 * written-off bonuses and receipt link.
 */
using Get.Front.BrataRex.Data.Dto.HttpRequest;
using Newtonsoft.Json;

namespace Get.Front.BrataRex.Data.Dto.Core
{
    using HttpResponse;
    using System;

    public class CustomData : GetLoyaltyResponse
    {
        [JsonProperty("orderId")]
        public Guid OrderId { get; set; }

        [JsonProperty("orderNumber")]
        public int OrderNumber { get; set; }

        [JsonProperty("orderClosed")]
        public bool OrderClosed { get; set; }

        [JsonProperty("orderSended")]
        public bool OrderSended { get; set; }

        [JsonProperty("writeOffBonuses")]
        public int WriteOffBonuses { get; set; }

        [JsonProperty("receiptLink")]
        public string ReceiptLink { get; set; }

        /// <summary>
        /// A null OrderMag is left out of serialized JSON instead of being written as null.
        /// </summary>
        [JsonProperty("orderMag", NullValueHandling = NullValueHandling.Ignore)]
        public OrderMag OrderMag { get; set; }
    }
}
