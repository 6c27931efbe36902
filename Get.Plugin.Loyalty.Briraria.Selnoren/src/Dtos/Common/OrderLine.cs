/*
 * Immutable record for one order line, with each property bound to a camel-case JSON field name
 * through System.Text.Json attributes.
 */
using System.Text.Json.Serialization;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Dtos.Common;

/// <summary>
/// AwardPurchaseCount is typed as object, so System.Text.Json deserializes it as a raw JsonElement
/// that callers must inspect themselves.
/// </summary>
public record OrderLine(
    [property: JsonPropertyName("programId")] int ProgramId,
    [property: JsonPropertyName("description")]
    string Description,
    [property: JsonPropertyName("purchaseCount")]
    int PurchaseCount,
    [property: JsonPropertyName("cboRequiredCount")]
    int CboRequiredCount,
    [property: JsonPropertyName("awardPurchaseCount")]
    object AwardPurchaseCount,
    [property: JsonPropertyName("points")] int Points);
