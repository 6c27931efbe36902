/*
 * Declares handlers for the config manager's log messages and saved-configuration events, shaped
 * as (sender, arguments) event handlers.
 */
using Get.Component.PluginConfigManager;
using Get.Component.PluginConfigManager.Events;
using System;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Interfaces
{
    public interface IConfigService
    {
        void OnLogMessagePrint(object sender, (LogLevel level, string message, Exception exception) e);
        void OnConfigurationChanged(object sender, ConfigurationSavedEventArgs e);
    }
}
