/*
 * Describes one purchase line as a record with an explicit constructor and init-only properties,
 * serialized with the camelCase names set by JsonPropertyName. Record equality compares all
 * fourteen properties, with Surcharges compared through its own Equals.
 */
using System;
using System.Text.Json.Serialization;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Dtos.Common;

/// <summary>
/// One purchase line of an order sent to the loyalty service; a modifier line points at its
/// owning line through ParentItemId. System.Text.Json reads it back through the constructor.
/// </summary>
public record Purchase
{
    /// <summary>
    /// Each parameter must keep matching a property by name, ignoring case, and by type; otherwise
    /// System.Text.Json cannot bind the constructor and fails to deserialize.
    /// </summary>
    public Purchase(Guid productItemId, Guid productId, decimal resultSum, string productName, decimal quantity, decimal price, string unitName,
        decimal discountAmount, Guid? parentItemId, Guid orderId, object surcharges, decimal total, int? size, string sizeName)
    {
        ProductItemId = productItemId;
        ProductId = productId;
        ResultSum = resultSum;
        ProductName = productName;
        Quantity = quantity;
        Price = price;
        UnitName = unitName;
        DiscountAmount = discountAmount;
        ParentItemId = parentItemId;
        OrderId = orderId;
        Surcharges = surcharges;
        Total = total;
        Size = size;
        SizeName = sizeName;
    }

    [JsonPropertyName("productItemId")] public Guid ProductItemId { get; init; }
    [JsonPropertyName("productId")] public Guid ProductId { get; init; }
    [JsonPropertyName("resultSum")] public decimal ResultSum { get; init; }
    [JsonPropertyName("productName")] public string ProductName { get; init; }
    [JsonPropertyName("quantity")] public decimal Quantity { get; init; }
    [JsonPropertyName("price")] public decimal Price { get; init; }
    [JsonPropertyName("unitName")] public string UnitName { get; init; }
    [JsonPropertyName("discountAmount")] public decimal DiscountAmount { get; init; }
    /// <summary>
    /// A null value is written as JSON null.
    /// </summary>
    [JsonPropertyName("parentItemId")] public Guid? ParentItemId { get; init; }
    [JsonPropertyName("orderId")] public Guid OrderId { get; init; }
    /// <summary>
    /// Typed as object, so System.Text.Json reads any value back as a JsonElement, not as a
    /// specific type.
    /// </summary>
    [JsonPropertyName("surcharges")] public object Surcharges { get; init; }
    [JsonPropertyName("total")] public decimal Total { get; init; }
    /// <summary>
    /// Nullable; a missing size is kept as null rather than zero.
    /// </summary>
    [JsonPropertyName("size")] public int? Size { get; init; }
    [JsonPropertyName("sizeName")] public string SizeName { get; init; }
}
