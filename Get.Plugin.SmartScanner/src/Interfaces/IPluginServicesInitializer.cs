using Get.Plugin.SmartScanner.Dtos;
using Get.Plugin.SmartScanner.Helpers;
using Get.Plugin.SmartScanner.Services;
using Resto.Front.Api;
using System.Net.Http;

namespace Get.Plugin.SmartScanner.Interfaces;

/// <summary>
/// Интерфейс для инициализации и управления жизненным циклом сервисов плагина
/// </summary>
public interface IPluginServicesInitializer
{
    /// <summary>
    /// Initializes and starts all plugin services
    /// </summary>
    void Start();
}
