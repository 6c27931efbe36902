/*
 * Request body that applies bonuses to one order, keyed by "UUID", for a mobile at a point of
 * sale.
 */
using System;
using Newtonsoft.Json;

namespace Get.Front.BrataRex.Data.Dto.HttpRequest
{
    public class SetLoaylityRequest
    {
        [JsonProperty("UUID")]
        public Guid OrderId { get; set; }

        [JsonProperty("mobile")]
        public string Mobile { get; set; }

        /// <summary>
        /// Bonuses are sent as a string, unlike the integer bonus fields on the other DTOs.
        /// </summary>
        [JsonProperty("bonuses")]
        public string Bonuses { get; set; }

        [JsonProperty("sell_addr")]
        public string SellAddr { get; set; }

        [JsonProperty("sell_id")]
        public string SellId { get; set; }
    }
}
