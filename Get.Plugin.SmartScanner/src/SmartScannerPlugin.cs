/*
 * Serves as the plugin entry point for the front host. The constructor sets up the dependency
 * container, resolves the services initializer and starts it, then notifies the user of success.
 * Startup errors are caught, shown as an error message and logged, so construction itself does not
 * throw from them. Dispose tears down the container.
 */
using System;
using Get.Plugin.SmartScanner.Core;
using Get.Plugin.SmartScanner.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Attributes.JetBrains;

namespace Get.Plugin.SmartScanner
{
    [PluginLicenseModuleId(21016318)]
    internal sealed class SmartScannerPlugin : IFrontPlugin
    {
        /// <summary>
        /// Used across the plugin as the message source and in UI texts.
        /// </summary>
        internal static string PluginName => "SmartScannerPlugin";
        public SmartScannerPlugin()
        {
            try
            {
                // Must run before any ResolveService call.
                DependencyInjectionContainer.Initialize();
                var pluginServicesInitializer = DependencyInjectionContainer.ResolveService<IPluginServicesInitializer>();
                pluginServicesInitializer.Start();

                PluginContext.Operations.AddNotificationMessage($"Плагин {PluginName} успешно запущен", PluginName);
            }
            catch (Exception e)
            {
                PluginContext.Operations.AddErrorMessage($"Непредвиденная ошибка при запуска плагина {PluginName}, обратитесь в службу технической поддержки!", PluginName);
                PluginContext.Log.Error($"Got exception in {nameof(SmartScannerPlugin)}", e);
            }
        }

        public void Dispose()
        {
            DependencyInjectionContainer.Dispose();
        }
    }
}
