using System;
using Get.Component.PluginConfigManager;
using Get.Component.PluginConfigManager.Events;

namespace Get.Front.BrataRex.Data.Interfaces.Services
{
    /// <summary>
    /// Holds the plugin settings and reacts to saved changes.
    /// </summary>
    public interface IConfigService
    {
        /// <summary>
        /// Builds the config manager over the plugin's parameters and attaches the handlers.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Receives the config manager's log events as a level, message and exception.
        /// </summary>
        void OnLogMessagePrint(object sender, (LogLevel level, string message, Exception exception) e);

        /// <summary>
        /// Handler for saved configuration.
        /// </summary>
        void OnConfigurationChanged(object sender, ConfigurationSavedEventArgs e);
    }
}
