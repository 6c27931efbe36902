/*
 * Maps a platform product to a menu DTO with a numeric code, Guid, title and portion or cocktail
 * flags. For flagged products it also builds alcohol ingredients with volumes, fetching charts
 * from the server API through the static container and waiting synchronously.
 */
using Get.Plugin.SmartScanner.Core;
using Get.Plugin.SmartScanner.Helpers;
using Get.Plugin.SmartScanner.Interfaces;
using Resto.Front.Api.Data.Assortment;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Get.Plugin.SmartScanner.Dtos
{
	public abstract class ProductDtoBase
	{
		protected ProductDtoBase(IProduct product, HashSet<Guid> alcoProductGuids)
		{
			// Number must parse as a 64-bit integer. Empty, non-numeric or too-long values all
			// throw OverflowException.
			if (!long.TryParse(product.Number, out long codeValue))
			{
				throw new OverflowException($"Артикул товара '{product.Name}' (Number='{product.Number}') слишком длинный и не подходит для типа Int64. Проверь значение артикула в BackOffice.");
			}
			Id = codeValue;
			Code = codeValue;
			Guid = product.Id;

			Title = product.Name;

			var isPortion = product.ProductTags.Any(t => t.Id == PluginSettingsHelper.PortionAlcoholTagId);
			var isCocktail = product.ProductTags.Any(t => t.Id == PluginSettingsHelper.CocktailTagId);

			IsPortion = isPortion;
			ProcessMillis = isPortion || isCocktail;

			AlcoParts = [];

			// Requires DependencyInjectionContainer.Initialize to have run; .Result blocks this
			// thread until the request finishes.
			if (ProcessMillis)
			{
				var apiClientiikoServer = DependencyInjectionContainer.ResolveService<IApiClientiikoServer>();
				var productCharts = apiClientiikoServer.GetAssemblyCharts(product.Id).Result;
				// Only the first chart assembling this product is used; no match leaves AlcoParts
				// empty.
				var preparedChart = productCharts?.FirstOrDefault(i => i.AssembledProductId == product.Id);

				if (preparedChart != null)
				{
					foreach (var item in preparedChart.Items)
					{
						if (alcoProductGuids.Contains(item.ProductId))
						{
							AlcoParts.Add(new AlcoPart
							{
								ProductGuid = item.ProductId,
								Volume = item.Amount * 1000 // переводим в мл
							});
						}
					}
				}
			}
		}

		[JsonRequired] public long Code { get; set; }
		[JsonRequired] public long Id { get; set; }
		[JsonRequired] public Guid Guid { get; set; }
		[JsonRequired] public string Title { get; set; }
		public bool IsPortion { get; set; }
		public bool ProcessMillis { get; set; }

		/// <summary>
		/// The list is omitted only when null, so the empty list the constructor assigns is still
		/// written.
		/// </summary>
		[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
		public List<AlcoPart> AlcoParts { get; set; }

	}
}
