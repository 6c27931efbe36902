/*
 * Holds an assembly chart for one assembled product: its validity dates and its item lines.
 */
namespace Get.Plugin.SmartScanner.Dtos
{
    public class AssemblyChart
    {
        public Guid Id { get; set; }

        public Guid AssembledProductId { get; set; }

        public DateTime DateFrom { get; set; }

        public DateTime DateTo { get; set; }

        public List<Item> Items { get; set; }
    }
}
