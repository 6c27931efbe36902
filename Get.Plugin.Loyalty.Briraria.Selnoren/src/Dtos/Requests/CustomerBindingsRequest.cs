/*
 * JSON request body that pairs a phone number with a pass identifier.
 */
using System.Text.Json.Serialization;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Dtos.Requests;

public record CustomerBindingsRequest(
	[property: JsonPropertyName("phone")] string Phone,
	[property: JsonPropertyName("passId")] string PassId
);
