/*
 * Describes one alcohol product by its product id. A product-based instance always gets a volume
 * of 10. When written through System.Text.Json, an empty id and a zero volume are left out.
 */
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using System.Text.Json.Serialization;

namespace Get.Plugin.SmartScanner.Dtos
{
    public class AlcoPart
    {
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public Guid ProductGuid { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public decimal Volume { get; set; }


        public AlcoPart(IProduct product)
        {
            this.ProductGuid = product.Id;
            this.Volume = 10;
        }

        public AlcoPart()
        {
        }
    }
}
