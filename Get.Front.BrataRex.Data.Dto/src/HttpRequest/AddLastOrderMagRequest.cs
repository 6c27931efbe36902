/*
 * Request body that sends a batch of orders under the "orders_list" key.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.Front.BrataRex.Data.Dto.HttpRequest
{
    /// <summary>
    /// Each OrderMag in the list holds a buyer's mobile and user id, the point of sale, the receipt
    /// link, the operation time, line items and a return flag.
    /// </summary>
    public class AddLastOrderMagRequest
    {
        [JsonProperty("orders_list")]
        public List<OrderMag> Orders { get; set; }        
    }

    public class OrderMag
    {
        /// <summary>
        /// The order id goes out under "UUID", the same key SetLoaylityRequest uses for its order
        /// id.
        /// </summary>
        [JsonProperty("UUID")]
        public Guid Id { get; set; }

        [JsonProperty("mobile")]
        public string Mobile { get; set; }

        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonProperty("sell_addr")]
        public string SellAddr { get; set; }

        [JsonProperty("sell_id")]
        public string SellId { get; set; }

        [JsonProperty("receipt_link")]
        public string ReceiptLink { get; set; }

        /// <summary>
        /// Without custom settings, Newtonsoft writes this DateTime in ISO 8601 form.
        /// </summary>
        [JsonProperty("dt_operation")]
        public DateTime DtOperation { get; set; }

        [JsonProperty("order_data")]
        public List<Item> Items { get; set; }

        [JsonProperty("isReturn")]
        public bool IsReturn { get; set; }
    }
}
