/*
 * Collects the active menu into the request payload at construction time. Products are split into
 * items and modifiers, alcohol products are picked by tag, and enabled visible payment types are
 * added. Construction can block, since portion and cocktail products fetch their assembly charts
 * while being mapped.
 */
using Get.Plugin.SmartScanner.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Get.Plugin.SmartScanner.Dtos
{
	public class MenuItemsRequest
	{
		public List<ItemDto> Items {get;  private set;}
		public List<ModifierDto> Modifiers {get;  private set;}
		public List<CurrencyDto> Currencies { get; private set; }
		public List<AlcoProduct> AlcoProducts { get; set; }
		public MenuItemsRequest()
		{
			var products = PluginContext.Operations.GetActiveProducts()
				.Where(p => p.IsActive).ToList();
			// The alcohol Guid set is built before Items and Modifiers because each DTO checks its
			// chart ingredients against it.
			var alcoProducts = products
				.Where(p => p.ProductTags.Any(t => t.Id == PluginSettingsHelper.AlcoholTagId)).ToList();
			var alcoProductList = alcoProducts.Select(p => new AlcoProduct(p)).ToList();
			var alcoProductGuids = new HashSet<Guid>(alcoProductList.Select(a => a.Guid));
			AlcoProducts = alcoProductList;
			// Every type other than Modifier becomes an item. A product whose Number is not an
			// Int64 throws and aborts the whole request.
			Items = products
				.Where(p => p.Type != ProductType.Modifier).Select(p => new ItemDto(p, alcoProductGuids))
				.ToList();
			Modifiers = products
				.Where(p => p.Type == ProductType.Modifier).Select(p => new ModifierDto(p, alcoProductGuids))
				.ToList();
			// Only payment types that are both enabled and not hidden are sent.
			Currencies = PluginContext.Operations.GetPaymentTypes()
				.Where(p => p.IsEnabled && !p.IsHidden)
				.Select(p => new CurrencyDto(p))
				.ToList();
		}
	}

	public class AlcoProduct
	{
		public Guid Guid { get; set; }
		public string Title { get; set; }
		public AlcoProduct(IProduct product)
		{
			try
			{
				Guid = product.Id;
			}
			catch (System.OverflowException)
			{
				throw new System.OverflowException($"Артикул товара '{product.Name}' (Number='{product.Number}') слишком длинный и не подходит для типа Int64. Проверь значение артикула в BackOffice.");
			}
			Title = product.Name;
		}
	}
}
