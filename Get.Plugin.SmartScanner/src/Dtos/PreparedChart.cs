/*
 * Assembly chart returned by GetAssemblyCharts. ProductDtoBase matches it by AssembledProductId
 * and reads its Items.
 */
using System;
using System.Collections.Generic;

namespace Get.Plugin.SmartScanner.Dtos;

public class PreparedChart
{
    public Guid Id { get; set; }
    public Guid AssembledProductId { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public List<Item> Items { get; set; }
}
