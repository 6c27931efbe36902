namespace Get.Plugin.Loyalty.Briraria.Selnoren.Dtos.Requests;

using System.Collections.Generic;
using Get.Plugin.Loyalty.Briraria.Selnoren.Dtos.Common;
using System.Text.Json.Serialization;

/// <summary>
/// Запрос для отправки данных о заказе
/// </summary>
public record PosOrdersRequest(
        string MerchantOrderId,
        string MerchantOrderNumber,
        decimal? Total,
        IReadOnlyList<Purchase> Purchases,
        int? TableNumber,
        bool? PositionalDiscount = null,
        bool? FiscalCheckBeforePayment = null)
{
	/// <summary>
	/// Id заказа из заказа
	/// </summary>
	[JsonPropertyName("merchantOrderId")]
	public string MerchantOrderId { get; init; } = MerchantOrderId;

	/// <summary>
	/// Номер чека из заказа
	/// </summary>
	[JsonPropertyName("merchantOrderNumber")]
	public string MerchantOrderNumber { get; init; } = MerchantOrderNumber;

	/// <summary>
	/// Сумма заказа "как есть" (без учёта акционных блюд)
	/// </summary>
	[JsonPropertyName("total")]
	public decimal? Total { get; init; } = Total;

	/// <summary>
	/// Список позиций
	/// </summary>
	[JsonPropertyName("purchases")]
	public IReadOnlyList<Purchase> Purchases { get; init; } = Purchases;

	/// <summary>
	/// Номер столика
	/// </summary>
	[JsonPropertyName("tableNumber")]
	public int? TableNumber { get; init; } = TableNumber;

	/// <summary>
	/// Признак того, что на маркетинговом сервере производится расчет акций для позиций и суммы заказа без учета позиционных скидок (скидки на конкретные блюда)
	/// </summary>
	[JsonPropertyName("positionalDiscount")]
	public bool? PositionalDiscount { get; init; } = PositionalDiscount;

	/// <summary>
	/// Признак того, что эквайер ожидает получение первичного фискального чека до старта операции
	/// </summary>
	[JsonPropertyName("fiscalCheckBeforePayment")]
	public bool? FiscalCheckBeforePayment { get; init; } = FiscalCheckBeforePayment;
}
