/*
 * JSON response that describes an order by its merchant order number, its purchases, POS type,
 * monetary totals and loyalty calculation results, using nested types from the Common DTO
 * namespace.
 */
using System.Text.Json.Serialization;
using System.Collections.Generic;
using Get.Plugin.Loyalty.Briraria.Selnoren.Dtos.Common;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Dtos.Responses;

/// <summary>
/// The three monetary fields are nullable, so an absent key or a JSON null comes through as null
/// instead of zero.
/// </summary>
public record CustomerBindingsResponse(
	[property: JsonPropertyName("id")] string Id,
	[property: JsonPropertyName("merchantOrderNumber")] string MerchantOrderNumber,
	[property: JsonPropertyName("purchases")] IReadOnlyList<Purchase> Purchases,
	[property: JsonPropertyName("posType")] string PosType,
	[property: JsonPropertyName("total")] decimal? Total,
	[property: JsonPropertyName("totalOriginal")] decimal? TotalOriginal,
	[property: JsonPropertyName("selnorenDiscount")] decimal? SelnorenDiscount,
	[property: JsonPropertyName("loyaltyCalcStats")] LoyaltyCalcStats LoyaltyCalcStats,
	[property: JsonPropertyName("pointCalcResult")] PointCalcResult PointCalcResult
);
