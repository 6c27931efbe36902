/*
 * Maps a platform payment type to the currency record sent to the backend, storing Kind as a plain
 * string.
 */
using Resto.Front.Api.Data.Payments;
using System;
using System.Text.Json.Serialization;

namespace Get.Plugin.SmartScanner.Dtos
{
	[JsonConverter(typeof(JsonStringEnumConverter))]
	public enum CurrencyKind
	{
		[JsonPropertyName("fruNoReceipt")] FruNoReceipt,
		[JsonPropertyName("fruPrintDiscount")] FruPrintDiscount,
		[JsonPropertyName("fruSummary")] FruSummary,
		[JsonPropertyName("fruFiscalDiscount")] FruFiscalDiscount,
		[JsonPropertyName("fruFiscal")] FruFiscal
	}

	public class CurrencyDto
	{
		public CurrencyDto(IPaymentType paymentType)
		{
			Guid = paymentType.Id;
			Title = paymentType.Name;
			// Only two kinds come from here: a type that prints a cheque is fruFiscal, and any
			// other is fruNoReceipt.
			Kind = paymentType.PrintCheque ? "fruFiscal" : "fruNoReceipt";
		}

		[JsonRequired] public Guid Guid { get; set; }
		[JsonRequired] public string Title { get; set; }
		[JsonRequired] public string Kind { get; set; }

		/// <summary>
		/// Reads the first 4 of the Guid's 16 bytes in machine byte order, so distinct Guids can
		/// give the same number.
		/// </summary>
		public static int GuidToInt32(Guid guid)
		{
			byte[] guidBytes = guid.ToByteArray();
			return BitConverter.ToInt32(guidBytes, 0);
		}
	}
}
