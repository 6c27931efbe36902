/*
 * Holds the plugin's fixed names and paths and the typed accessors the rest of the plugin uses to
 * read settings. PluginConfigHelper supplies the display names, which also serve as configuration
 * keys. On every property read, PluginSettingsHelper resolves ConfigService from
 * DependencyInjectionContainer and asks its ConfigManager for the parameter by that key. For
 * string settings it falls back to the field declared in ConfigService when the stored value is
 * missing or empty. CheckModifiedParams runs the required-field check in GetConfigErrors, reports
 * failures to the cashier and the log, and records the outcome in the shared IsConfigValid flag.
 */
using System;
using System.Reflection;
using Resto.Front.Api;
using System.Collections.Generic;
using System.Linq;
using Get.Plugin.Loyalty.Briraria.Selnoren.Core;
using Get.Plugin.Loyalty.Briraria.Selnoren.Interfaces;
using Get.Plugin.Loyalty.Briraria.Selnoren.Properties;
using Get.Component.PluginConfigManager;
using Events = Get.Component.PluginConfigManager.Events;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Configuration
{
    /// <summary>
    /// Each name here is used both to construct a ConfigParameter in ConfigService and to look it
    /// up later through GetParameter, so changing the text changes the lookup key.
    /// </summary>
    public class PluginConfigHelper
    {
        #region Plugin variables

        /// <summary>
        /// Plugin name
        /// </summary>
        internal static string PluginName => "SelnorenLoyaltyPlugin";

        /// <summary>
        /// Path to plugins DLL
        /// </summary>
        internal static string PluginPath => System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        ///  Plugin version
        /// </summary>
        internal static string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// Config file name
        /// </summary>
        internal static string ConfigName => $"{PluginName}.Config";

        /// <summary>
        /// Path to config file
        /// </summary>
        internal static string ConfigPath => System.IO.Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), ConfigName + ".json");

        #endregion

        /// <summary>
        /// The display names below are passed unchanged to GetParameter by PluginSettingsHelper, so
        /// the text itself is the key for each setting.
        /// </summary>
        internal static string FullLogParamName => "Включить расширенное логирование";

        /// <summary>
        /// Название для сервиса внешних операций
        /// </summary>
        public static string ExternalOperationsServiceName => "Название для сервиса внешних операций";

        /// <summary>
        /// Адрес сервера Selnoren
        /// </summary>
        public static string BaseAddressName => "Адрес сервера Selnoren";

        /// <summary>
        /// Api-Version Selnoren
        /// </summary>
        public static string ApiVersionName => "Api-Version Selnoren";

        /// <summary>
        /// X-Cash-ID Selnoren
        /// </summary>
        public static string XCashIDName => "X-Cash-ID Selnoren";

        /// <summary>
        /// X-Store-ID Selnoren
        /// </summary>
        public static string XStoreIDName => "X-Store-ID Selnoren";

        /// <summary>
        /// X-Merchant-ID Selnoren
        /// </summary>
        public static string XMerchantIDName => "X-Merchant-ID Selnoren";

        /// <summary>
        /// Authorization Selnoren
        /// </summary>
        public static string AuthorizationTokenName => "Authorization";

        /// <summary>
        /// Id скидки в Front для бонусов SELNOREN 
        /// </summary>
        public static string SelnorenDiscountName => "Скидка для бонусов Selnoren";

    }

    public class PluginSettingsHelper
    {
        /// <summary>
        /// Built anew on every access; ConfigService takes the Last() element of the returned list
        /// as FullLog's default.
        /// </summary>
        public static List<ConfigOption> DefaultBooleanChooser => ConfigParameter<ConfigOption>.CreateDefaultBooleanOptions(
            "ДА",
            "НЕТ");
        /// <summary>
        /// Written by ConfigService.OnConfigurationChanged after each save; it starts as an empty
        /// list rather than null.
        /// </summary>
        public static List<Events.ModifiedParameter> ModifiedParameters { get; set; } = new List<Events.ModifiedParameter>();

        /// <summary>
        /// Shared status flag: CheckModifiedParams sets it to true at its start and leaves it false
        /// when validation fails or throws.
        /// </summary>
        public static bool IsConfigValid = true;

        public static bool FullLog
        {
            get
            {
                // Every property here repeats this lookup on each read; the cast throws
                // InvalidCastException if the registered IConfigService is not a ConfigService.
                var configService = (ConfigService)DependencyInjectionContainer.GetService<IConfigService>();
                var paramFullLog = configService.ConfigManager.GetParameter<ConfigOption>(PluginConfigHelper.FullLogParamName);
                // A missing parameter reads as false. Otherwise the selected option's Id must be
                // text that bool.Parse accepts ("True" or "False" in any case), or the read throws
                // FormatException.
                return paramFullLog != null && bool.Parse(paramFullLog.Value.Id);
            }
        }
        public static string BaseAddress
        {
            get
            {
                var configService = (ConfigService)DependencyInjectionContainer.GetService<IConfigService>();
                var paramBaseAddress = configService.ConfigManager.GetParameter<string>(PluginConfigHelper.BaseAddressName);
                // Same pattern for every string setting: a missing parameter or an empty stored
                // value returns the Value of the matching ConfigService field, whose declared
                // default is string.Empty.
                if (paramBaseAddress == null || string.IsNullOrEmpty(paramBaseAddress.Value))
                {
                    return configService.BaseAddress.Value;
                }
                return paramBaseAddress.Value;
            }
        }
        public static Guid SelnorenDiscountId
        {
            get
            {
                var configService = (ConfigService)DependencyInjectionContainer.GetService<IConfigService>();
                var parameter = configService.ConfigManager.GetParameter<ConfigOption>(PluginConfigHelper.SelnorenDiscountName);
                // Unlike the string settings, only a missing parameter triggers the fallback.
                // Guid.Parse throws FormatException if the option Id is not Guid text.
                if (parameter == null)
                {
                    return Guid.Parse(configService.SelnorenDiscountId.Value.Id);
                }
                return Guid.Parse(parameter.Value.Id);
            }

        }
        public static string ExternalOperationsServiceName
        {
            get
            {
                var configService = (ConfigService)DependencyInjectionContainer.GetService<IConfigService>();
                var paramExternalOperationsServiceName = configService.ConfigManager.GetParameter<string>(PluginConfigHelper.ExternalOperationsServiceName);
                if (paramExternalOperationsServiceName == null || string.IsNullOrEmpty(paramExternalOperationsServiceName.Value))
                {
                    return configService.ExternalOperationsServiceName.Value;
                }
                return paramExternalOperationsServiceName.Value;
            }
        }
        public static string AuthorizationToken
        {
            get
            {
                var configService = (ConfigService)DependencyInjectionContainer.GetService<IConfigService>();
                var paramAuthorizationToken = configService.ConfigManager.GetParameter<string>(PluginConfigHelper.AuthorizationTokenName);
                if (paramAuthorizationToken == null || string.IsNullOrEmpty(paramAuthorizationToken.Value))
                {
                    return configService.AuthorizationToken.Value;
                }
                return paramAuthorizationToken.Value;
            }
        }
        public static string XMerchantID
        {
            get
            {
                var configService = (ConfigService)DependencyInjectionContainer.GetService<IConfigService>();
                var paramXMerchantID = configService.ConfigManager.GetParameter<string>(PluginConfigHelper.XMerchantIDName);
                if (paramXMerchantID == null || string.IsNullOrEmpty(paramXMerchantID.Value))
                {
                    return configService.XMerchantID.Value;
                }
                return paramXMerchantID.Value;
            }
        }
        public static string XStoreID
        {
            get
            {
                var configService = (ConfigService)DependencyInjectionContainer.GetService<IConfigService>();
                var paramXStoreID = configService.ConfigManager.GetParameter<string>(PluginConfigHelper.XStoreIDName);
                if (paramXStoreID == null || string.IsNullOrEmpty(paramXStoreID.Value))
                {
                    return configService.XStoreID.Value;
                }
                return paramXStoreID.Value;
            }
        }
        public static string XCashID
        {
            get
            {
                var configService = (ConfigService)DependencyInjectionContainer.GetService<IConfigService>();
                var paramXCashID = configService.ConfigManager.GetParameter<string>(PluginConfigHelper.XCashIDName);
                if (paramXCashID == null || string.IsNullOrEmpty(paramXCashID.Value))
                {
                    return configService.XCashID.Value;
                }
                return paramXCashID.Value;
            }
        }
        public static string ApiVersion
        {
            get
            {
                var configService = (ConfigService)DependencyInjectionContainer.GetService<IConfigService>();
                var paramApiVersion = configService.ConfigManager.GetParameter<string>(PluginConfigHelper.ApiVersionName);
                if (paramApiVersion == null || string.IsNullOrEmpty(paramApiVersion.Value))
                {
                    return configService.ApiVersion.Value;
                }
                return paramApiVersion.Value;
            }
        }

        /// <summary>
        /// Метод, вызывается из шапки, при запуске плагина на выполнение
        /// Проверяет сохраняемые в настройках параметры и ставит статус плагина, в зависимости от проверки
        /// </summary>
        /// <returns></returns>
        public static bool CheckModifiedParams()
        {
            try
            {
                // Reset first, so a failure from an earlier call does not persist once the
                // settings pass.
                IsConfigValid = true;
                var errorSettings = GetConfigErrors();
                if (errorSettings.Any())
                {
                    // If only XCashID and ApiVersion are empty, allErrors is "XCashIDName,
                    // ApiVersionName". The property identifiers appear rather than the display
                    // names because GetConfigErrors uses nameof.
                    string allErrors = string.Join(", ", errorSettings);
                    var warnStr = string.Format(Resources.InvalidConfigValues, allErrors, PluginConfigHelper.PluginName);
                    var errStr = $"Configuration validation failed: {string.Join(", ", errorSettings)}. " +
                                 $"Failed to export menu. Please correct the settings in Add-ons -> {PluginConfigHelper.PluginName}";
                    // The cashier sees the localized InvalidConfigValues text; errStr goes only to
                    // the log.
                    PluginContext.Operations.AddErrorMessage(warnStr, PluginConfigHelper.PluginName);
                    PluginContext.Log.Error(errStr);
                    IsConfigValid = false;
                    return false;
                }

                // Resolves the API client from the container and discards it. Any exception raised
                // during that resolution is caught below and marks the configuration invalid.
                _ = DependencyInjectionContainer.GetService<IApiClient>();

                return IsConfigValid;
            }
            catch (Exception ex)
            {
                IsConfigValid = false;
                PluginContext.Operations.AddErrorMessage(Resources.UnexpectedError, ex.Message);
                PluginContext.Log.Error("Error in CheckModifiedParams", ex);
                return false;
            }

        }

        /// <summary>
        /// Возвращает имена незаполненных параметров настроек
        /// </summary>
        /// <returns></returns>
        private static List<string> GetConfigErrors()
        {
            try
            {
                // The checks run in a fixed order, so the joined error text lists the settings in
                // this order.
                var errorList = new List<string>();
                if (string.IsNullOrEmpty(BaseAddress))
                {
                    // nameof yields the identifier "BaseAddressName". For the service-name check
                    // it yields "ExternalOperationsServiceName", because that property has no Name
                    // suffix.
                    errorList.Add(nameof(PluginConfigHelper.BaseAddressName));
                }
                if (string.IsNullOrEmpty(ExternalOperationsServiceName))
                {
                    errorList.Add(nameof(PluginConfigHelper.ExternalOperationsServiceName));
                }
                if (string.IsNullOrEmpty(XCashID))
                {
                    errorList.Add(nameof(PluginConfigHelper.XCashIDName));
                }
                if (string.IsNullOrEmpty(XStoreID))
                {
                    errorList.Add(nameof(PluginConfigHelper.XStoreIDName));
                }
                if (string.IsNullOrEmpty(XMerchantID))
                {
                    errorList.Add(nameof(PluginConfigHelper.XMerchantIDName));
                }
                if (string.IsNullOrEmpty(ApiVersion))
                {
                    errorList.Add(nameof(PluginConfigHelper.ApiVersionName));
                }
                if (string.IsNullOrEmpty(AuthorizationToken))
                {
                    errorList.Add(nameof(PluginConfigHelper.AuthorizationTokenName));
                }

                return errorList;
            }
            catch (Exception ex)
            {
                // On failure an empty list is returned, which CheckModifiedParams treats the same
                // as no missing settings.
                PluginContext.Log.Info($"{ex}");
                PluginContext.Operations.AddErrorMessage(Resources.UnexpectedError, PluginConfigHelper.PluginName);
                return new List<string>();
            }
        }
    }
}
