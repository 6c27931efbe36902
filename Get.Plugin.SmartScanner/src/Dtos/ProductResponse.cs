/*
 * Product record in the list returned by IApiClientiikoServer.GetProductList, with settable
 * properties for deserialization.
 */
using System;

namespace Get.Plugin.SmartScanner.Dtos;

public class ProductResponse
{
    public Guid Id { get; set; }
    public bool Deleted { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string Num { get; set; }
    public string Code { get; set; }
    public string Parent { get; set; }
    public decimal UnitWeight { get; set; }
    public decimal UnitCapacity { get; set; }
}
