/*
 * Holds one line of an AssemblyChart: the product, its store and size specifications, and its
 * amounts. Each line carries decimal amounts plus numbered integer amount pairs, and a package
 * count with its type. The specifications are left untyped as object, so their JSON shape is not
 * fixed here.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Get.Plugin.SmartScanner.Dtos
{
    public class Item
    {
        public Guid Id { get; set; }

        public decimal SortWeight { get; set; }

        public Guid ProductId { get; set; }

        public object ProductSizeSpecification { get; set; }

        public object StoreSpecification { get; set; }

        public decimal AmountIn { get; set; }

        public decimal AmountMiddle { get; set; }

        public decimal AmountOut { get; set; }

        public int AmountIn1 { get; set; }

        public int AmountOut1 { get; set; }

        public int AmountIn2 { get; set; }

        public int AmountOut2 { get; set; }

        public int AmountIn3 { get; set; }

        public int AmountOut3 { get; set; }

        public int PackageCount { get; set; }

        public Guid PackageTypeId { get; set; }

        public decimal Amount { get; set; }
    }
}
