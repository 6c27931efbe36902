/*
 * One order line, serialized inside OrderMag's "order_data" list.
 */
using Newtonsoft.Json;

namespace Get.Front.BrataRex.Data.Dto.HttpRequest
{
    public class Item
    {
        [JsonProperty("item_code")]
        public string ItemCode { get; set; }

        /// <summary>
        /// Count and price are decimals, so fractional quantities such as 0.5 of a unit fit.
        /// </summary>
        [JsonProperty("item_count")]
        public decimal ItemCount { get; set; }

        [JsonProperty("item_unit")]
        public string ItemUnit { get; set; }

        [JsonProperty("item_price")]
        public decimal ItemPrice { get; set; }
    }    
}
