using Get.Component.PluginConfigManager;
using Get.Component.PluginConfigManager.Events;
using System;

namespace Get.Plugin.SmartScanner.Interfaces
{
    /// <summary>
    /// Defines operations for managing configuration settings.
    /// </summary>
    public interface IConfigService
    {
        #region EventHandlers

        /// <summary>
        /// Handles the event when a log message is printed.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The tuple containing log level, log message, and exception.</param>
        void OnLogMessagePrint(object sender, (LogLevel level, string message, Exception exception) e);

        /// <summary>
        /// Handles the event when the configuration is changed.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments containing configuration data.</param>
        void OnConfigurationChanged(object sender, ConfigurationSavedEventArgs e);

        #endregion
    }
}
