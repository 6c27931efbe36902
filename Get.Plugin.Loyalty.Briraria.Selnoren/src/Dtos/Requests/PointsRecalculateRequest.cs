namespace Get.Plugin.Loyalty.Briraria.Selnoren.Dtos.Requests;

using System.Text.Json.Serialization;

/// <summary>
/// Поля для запроса пересчёта бонусов
/// </summary>
public record PointsRecalculateRequest(int? Points)
{
	/// <summary>
	/// Сумма в бонусных баллах для оплаты
	/// </summary>
	[JsonPropertyName("points")]
	public int? Points { get; init; } = Points;
}
