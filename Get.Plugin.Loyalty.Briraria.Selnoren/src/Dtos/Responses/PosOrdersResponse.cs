/*
 * JSON response that holds an order identifier and a QR string.
 */
using System.Text.Json.Serialization;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Dtos.Responses;

public record PosOrdersResponse(
	[property: JsonPropertyName("orderId")] string OrderId,
	[property: JsonPropertyName("qr")] string Qr
);
