/*
 * Declares the plugin's configurable parameters, each with a name from PluginConfigHelper and a
 * default value. The constructor gathers them into BaseParameters, records their names in the
 * static ParameterNames, builds a ConfigManager from the config path, the plugin name and that
 * list, and subscribes to its log and change events. When a save is reported, each changed
 * parameter is logged and the changes are copied into PluginSettingsHelper.ModifiedParameters,
 * where other code can read them.
 */
using Get.Component.PluginConfigManager;
using Get.Plugin.SmartScanner.Helpers;
using Get.Plugin.SmartScanner.Interfaces;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Get.Plugin.SmartScanner.Services
{
    public class ConfigService : IConfigService
    {
        public ConfigManager ConfigManager;
        public List<IBaseParameter> BaseParameters;
        /// <summary>
        /// Static, so every new ConfigService overwrites the names gathered by the previous one.
        /// </summary>
        public static List<string> ParameterNames;

        //Логгирование событий
        public readonly ConfigParameter<ConfigOption> FullLog
         = new ConfigParameter<ConfigOption>(PluginConfigHelper.FullLogParamName,
            PluginSettingsHelper.DefaultChooserForBoolean.Last(), false);

        //Host address api сервера
        public readonly ConfigParameter<string> BaseAddressServerApi
         = new ConfigParameter<string>(PluginConfigHelper.BaseAddressServerApiName, string.Empty, false);

        //Login api сервера
        public readonly ConfigParameter<string> LoginServerApi
         = new ConfigParameter<string>(PluginConfigHelper.LoginServerApiName, string.Empty, false);

        //Password api сервера
        public readonly ConfigParameter<string> PasswordServerApi
         = new ConfigParameter<string>(PluginConfigHelper.PasswordServerApiName, string.Empty, true);

        //Host address api плагина
        public readonly ConfigParameter<string> BaseAddress
         = new ConfigParameter<string>(PluginConfigHelper.BaseAddressName, string.Empty, false);

        //Api key
        public readonly ConfigParameter<string> ApiKey
         = new ConfigParameter<string>(PluginConfigHelper.ApiKeyName, string.Empty, false);

        //Интервал выгрузки в минутах
        public readonly ConfigParameter<int> MenuExportTimeoutMinutes
         = new ConfigParameter<int>(PluginConfigHelper.MenuExportTimeoutMinutesName, 0, false);

        //Путь к приложению SmartScanner
        public readonly ConfigParameter<string> SmartScannerAppPath
         = new ConfigParameter<string>(PluginConfigHelper.SmartScannerAppPathName, 
             "C:\\Melvenex\\EgaisDaCore\\distrib\\WriteOffClient.exe", false);

        /// <summary>
        /// The three tag IDs default to Guid.Empty. MenuSyncService checks each one against the
        /// product tags the front reports.
        /// </summary>
        public readonly ConfigParameter<Guid> PortionAlcoholTagId
            = new ConfigParameter<Guid>(PluginConfigHelper.PortionAlcoholTagIdName, Guid.Empty, false);
        
        public readonly ConfigParameter<Guid> AlcoholTagId
            = new ConfigParameter<Guid>(PluginConfigHelper.AlcoholTagIdName, Guid.Empty, false);

        public readonly ConfigParameter<Guid> CocktailTagId
            = new ConfigParameter<Guid>(PluginConfigHelper.CocktailTagIdName, Guid.Empty, false);


        public ConfigService()
        {
            // Only parameters in this list are handed to ConfigManager and named in
            // ParameterNames. A new field must also be added here.
            BaseParameters = new List<IBaseParameter>()
            {
                FullLog,
                BaseAddress,
                ApiKey,
                MenuExportTimeoutMinutes,
                SmartScannerAppPath,
                PortionAlcoholTagId,
                AlcoholTagId,
                BaseAddressServerApi,
                LoginServerApi,
                PasswordServerApi,
                CocktailTagId
            };
            ParameterNames = BaseParameters.Select(i => i.Name).ToList();
            ConfigManager = new ConfigManager(PluginConfigHelper.ConfigPath, PluginConfigHelper.PluginName, BaseParameters);
            // The handlers are attached after the ConfigManager constructor has finished, so any
            // message raised during construction does not reach OnLogMessagePrint.
            ConfigManager.LogMessage += OnLogMessagePrint;
            ConfigManager.ConfigurationChanged += OnConfigurationChanged;
        }

        /// <summary>Обработчик сохранения настроек менеджера конфигурации</summary>
        public void OnConfigurationChanged(object sender, Component.PluginConfigManager.Events.ConfigurationSavedEventArgs e)
        {
            // Each change is logged at warning level. ToList then stores a separate list, so later
            // changes to the event's list do not affect PluginSettingsHelper.
            e.ModifiedParameters.ForEach(item
                   => PluginContext.Log.Warn($"[{nameof(ConfigService)}] - Update parametr {item}"));
            PluginSettingsHelper.ModifiedParameters = e.ModifiedParameters.ToList();
            e.ModifiedParameters.GroupBy(p => p.Name).ToDictionary(g => g.Key, g => g.Last().NewValue?.ToString());
        }

        /// <summary>Обработчик сообщений менеджера конфигурации</summary>
        public void OnLogMessagePrint(object sender, (LogLevel level, string message, Exception exception) e)
        {
            // Only Debug messages go to the info log; every other level is logged as an error
            // together with the attached exception.
            if (e.level == LogLevel.Debug)
                PluginContext.Log.Info($"[{nameof(ConfigService)}] - {e.message}");
            else
                PluginContext.Log.Error($"[{nameof(ConfigService)}] - {e.message}", e.exception);
        }
    }
}
