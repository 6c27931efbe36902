/*
 * Declares the plugin's configuration service: an Initialize call to set it up, plus two handlers
 * whose signatures fit a log-message event and a configuration-saved event.
 */
using System;
using Get.Component.PluginConfigManager.Events;

namespace Get.Front.TalreRex.Data.Interfaces.Services
{
    /// <summary>
    ///     Сервис конфигураций плагина.
    /// </summary>
    public interface IConfigService
    {
        void Initialize();

        void OnLogMessagePrint(
            object sender,
            (Get.Component.PluginConfigManager.LogLevel level, string message, Exception exception) e);

        void OnConfigurationChanged(object sender, ConfigurationSavedEventArgs e);
    }
}
