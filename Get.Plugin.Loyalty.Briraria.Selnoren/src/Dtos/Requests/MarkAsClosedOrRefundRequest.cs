/*
 * JSON request body that carries a single decimal amount under the "amount" key.
 */
using System.Text.Json.Serialization;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Dtos.Requests;

public record MarkAsClosedOrRefundRequest(
	[property: JsonPropertyName("amount")] decimal Amount
);
