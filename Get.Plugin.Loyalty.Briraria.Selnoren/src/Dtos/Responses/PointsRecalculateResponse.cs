/*
 * JSON response with the same shape as CustomerBindingsResponse, except that it carries externalId
 * in place of merchantOrderNumber.
 */
using System.Text.Json.Serialization;
using System.Collections.Generic;
using Get.Plugin.Loyalty.Briraria.Selnoren.Dtos.Common;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Dtos.Responses;

/// <summary>
/// The totals here are non-nullable decimals, so a missing key deserializes to 0 and an explicit
/// JSON null fails deserialization.
/// </summary>
public record PointsRecalculateResponse(
	[property: JsonPropertyName("id")] string Id,
	[property: JsonPropertyName("externalId")] string ExternalId,
	[property: JsonPropertyName("purchases")] IReadOnlyList<Purchase> Purchases,
	[property: JsonPropertyName("posType")] string PosType,
	[property: JsonPropertyName("total")] decimal Total,
	[property: JsonPropertyName("totalOriginal")] decimal TotalOriginal,
	[property: JsonPropertyName("selnorenDiscount")] decimal SelnorenDiscount,
	[property: JsonPropertyName("loyaltyCalcStats")] LoyaltyCalcStats LoyaltyCalcStats,
	[property: JsonPropertyName("pointCalcResult")] PointCalcResult PointCalcResult
);
