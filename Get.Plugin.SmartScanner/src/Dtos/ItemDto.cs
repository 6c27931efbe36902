/*
 * Non-modifier product in the menu payload; all mapping is inherited from ProductDtoBase.
 */
using Resto.Front.Api.Data.Assortment;
using System;
using System.Collections.Generic;

namespace Get.Plugin.SmartScanner.Dtos
{
	public class ItemDto : ProductDtoBase
	{
		public ItemDto(IProduct product, HashSet<Guid> alcoProductGuids) : base(product, alcoProductGuids) { }
	}
}
