/*
 * Describes a cash register for the backend: its number as Id, its friendly name as Title, and the
 * host restaurant name queried at construction.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using System.Text.Json.Serialization;

namespace Get.Plugin.SmartScanner.Dtos
{
	public class StationDto
	{
		public StationDto(ICashRegisterInfo device)
		{
			Id = device.Number;
			Title = device.FriendlyName;
			Restaurant = PluginContext.Operations.GetHostRestaurant().Name;
		}

		[JsonRequired] public int Id { get; set; }
		[JsonRequired] public string Title { get; set; }
		public string Restaurant { get; set; }
	}
}
