/*
 * Declares the plugin's nine settings with their defaults and hands them to a ConfigManager bound
 * to the JSON file named by PluginConfigHelper.ConfigPath. PluginSettingsHelper later resolves
 * this instance from the container and reads values back through ConfigManager by display name,
 * falling back to the field objects declared here. The manager's log output is routed into the
 * front-office log. Each saved configuration change is logged and copied into
 * PluginSettingsHelper.ModifiedParameters.
 */
using Microsoft.Extensions.DependencyInjection;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Get.Component.PluginConfigManager;
using Events = Get.Component.PluginConfigManager.Events;
using Get.Plugin.Loyalty.Briraria.Selnoren.Core;
using Get.Plugin.Loyalty.Briraria.Selnoren.Interfaces;
using Get.Plugin.Loyalty.Briraria.Selnoren.Properties;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Configuration
{
    public class ConfigService : IConfigService
    {
        public ConfigManager ConfigManager;
        public List<IBaseParameter> BaseParameters;

        /// <summary>
        /// Static, so every constructor call rebuilds it and it always reflects the most recently
        /// constructed instance.
        /// </summary>
        public static List<string> ParameterNames;
        /// <summary>
        /// Read from the front-office API once, when the class is first initialized; discount types
        /// added later do not appear in this list.
        /// </summary>
        private static IReadOnlyList<IDiscountType> _discountTypes = PluginContext.Operations.GetDiscountTypes();

        public readonly ConfigParameter<ConfigOption> FullLog =
            new ConfigParameter<ConfigOption>(
                PluginConfigHelper.FullLogParamName,
                PluginSettingsHelper.DefaultBooleanChooser.Last(),
                isSensitive: false,
                isDynamic: false);
        public readonly ConfigParameter<string> BaseAddress = new ConfigParameter<string>(PluginConfigHelper.BaseAddressName, string.Empty, false, false);
        public readonly ConfigParameter<string> ExternalOperationsServiceName = new ConfigParameter<string>(PluginConfigHelper.ExternalOperationsServiceName, string.Empty, false, false);
        public readonly ConfigParameter<string> ApiVersion = new ConfigParameter<string>(PluginConfigHelper.ApiVersionName, string.Empty, false, false);
        public readonly ConfigParameter<string> XCashID = new ConfigParameter<string>(PluginConfigHelper.XCashIDName, string.Empty, false, false);
        public readonly ConfigParameter<string> XStoreID = new ConfigParameter<string>(PluginConfigHelper.XStoreIDName, string.Empty, false, false);
        public readonly ConfigParameter<string> XMerchantID = new ConfigParameter<string>(PluginConfigHelper.XMerchantIDName, string.Empty, false, false);
        /// <summary>
        /// The third argument is true only for the token, matching the isSensitive position named
        /// on FullLog.
        /// </summary>
        public readonly ConfigParameter<string> AuthorizationToken = new ConfigParameter<string>(PluginConfigHelper.AuthorizationTokenName, string.Empty, true, false);
        public readonly ConfigParameter<ConfigOption> SelnorenDiscountId =
            new ConfigParameter<ConfigOption>(
                PluginConfigHelper.SelnorenDiscountName,
                _discountTypes.Select(t => new ConfigOption(t.Name, t.Id.ToString())).FirstOrDefault(),
                new List<ConfigOption>());

        public ConfigService()
        {
            BaseParameters = new List<IBaseParameter>(9)
            {
                FullLog,
                BaseAddress,
                ExternalOperationsServiceName,
                ApiVersion,
                XCashID,
                XStoreID,
                XMerchantID,
                AuthorizationToken,
                SelnorenDiscountId
            };
            ParameterNames = BaseParameters.Select(i => i.Name).ToList();

            ConfigManager = new ConfigManager(
                PluginConfigHelper.ConfigPath,
                PluginConfigHelper.PluginName,
                BaseParameters);

            // The handlers are attached after the ConfigManager constructor returns, so anything
            // raised during construction has no subscribers and is not routed through them.
            ConfigManager.LogMessage += OnLogMessagePrint;
            ConfigManager.ConfigurationChanged += OnConfigurationChanged;
        }

        public void OnConfigurationChanged(object sender, Events.ConfigurationSavedEventArgs e)
        {
            e.ModifiedParameters.ForEach(item =>
            {
                PluginContext.Log.Warn($"[{nameof(ConfigService)}] - Update parameter {item}");
            });
            
            // The list is replaced, not appended to, so only the parameters from the latest save
            // are kept.
            PluginSettingsHelper.ModifiedParameters = e.ModifiedParameters.ToList();
        }

        public void OnLogMessagePrint(object sender, (LogLevel level, string message, Exception exception) e)
        {
            // Every level other than Info, including warnings, is written as an error together
            // with the exception.
            if(e.level == LogLevel.Info)
                PluginContext.Log.Info($"[{nameof(ConfigService)}] - {e.message}");
            else
                PluginContext.Log.Error($"[{nameof(ConfigService)}] - {e.message}", e.exception);
        }
    }
}
