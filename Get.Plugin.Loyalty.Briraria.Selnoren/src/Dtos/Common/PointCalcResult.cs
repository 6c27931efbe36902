using System.Text.Json.Serialization;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Dtos.Common;

/// <summary>
/// The points the customer may spend on the order and the money value of one point.
/// </summary>
public record PointCalcResult(
    [property: JsonPropertyName("availablePoints")] int AvailablePoints,
    [property: JsonPropertyName("pointRate")] decimal PointRate);
