/*
 * Reads the plugin's settings from the configuration manager each time a property is read, casting
 * the injected IConfigService to ConfigService to reach it. Missing or malformed values turn into
 * defaults or empty strings, together with a front error message. TryGetCredentials authenticates
 * with the Pin setting, and the Boolean settings are parsed from ConfigOption values.
 */
using System.Collections.Generic;
using System.Linq;
using Get.Component.PluginConfigManager;
using Get.Front.TalreRex.Core;
using Get.Front.TalreRex.Data.Interfaces.Helpers;
using Get.Front.TalreRex.Data.Interfaces.Services;
using Get.Front.BrataRex.Localization;
using Get.Front.TalreRex.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;

namespace Get.Front.TalreRex.Helpers
{
    internal class SettingsHelper : ISettingsHelper
    {
        private readonly IConfigService _configService;

        public SettingsHelper(IConfigService configService)
        {
            _configService = configService;
        }

        /// <summary>
        /// Builds a new two-entry list on every access. Its texts come from Boolean.ToString, so
        /// they are True and False.
        /// </summary>
        internal static List<ConfigOption> DefaultChooserForBoolean => new List<ConfigOption>(2)
        {
            new ConfigOption(true.ToString(), "0"),
            new ConfigOption(false.ToString(), "1")
        };

        public string BaseUrl
        {
            get
            {
                // A missing or empty base URL falls back to CoreData.DefaultBaseUrl and adds an
                // error message on every read, not only the first.
                var baseUrl = ((ConfigService) _configService).ConfigManager.GetParameter<string>(CoreData.BaseUrlParamName);

                if (baseUrl == null || string.IsNullOrEmpty(baseUrl.Value))
                {
                    PluginContext.Operations.AddErrorMessage(UIResources.IncorrectBaseUrlSetDefault, CoreData.InstanceFullName);
                    return CoreData.DefaultBaseUrl;
                }

                return baseUrl.Value;
            }
        }

        public string Username
        {
            get
            {
                var username = ((ConfigService) _configService).ConfigManager.GetParameter<string>(CoreData.UsernameParamName);

                // An empty username only produces an error message; the getter still returns the
                // value, with null turned into an empty string.
                if (string.IsNullOrEmpty(username.Value))
                {
                    PluginContext.Operations.AddErrorMessage(UIResources.IncorrectUsernameInConfig, CoreData.InstanceFullName);
                }

                return username.Value ?? string.Empty;
            }
        }

        public string Password
        {
            get
            {
                var password = ((ConfigService) _configService).ConfigManager.GetParameter<string>(CoreData.PasswordParamName);

                // Handled like Username: an empty value produces an error message, and the result
                // is never null.
                if (string.IsNullOrEmpty(password.Value))
                {
                    PluginContext.Operations.AddErrorMessage(UIResources.IncorrectPasswordInConfig, CoreData.InstanceFullName);
                }

                return password.Value ?? string.Empty;
            }
        }

        public string Pin
        {
            get
            {
                var configService = (ConfigService) _configService;
                var pinParam = configService.ConfigManager.GetParameter<string>(CoreData.PinParamName);

                // Any non-digit character makes the getter fall back to ConfigService.Pin. An
                // empty value passes this check, because All returns true for an empty sequence.
                if (!pinParam.Value.All(char.IsDigit))
                {
                    PluginContext.Operations.AddErrorMessage(UIResources.IncorrectPinFormatSetDefault,
                        CoreData.InstanceFullName);

                    return configService.Pin.Value;
                }

                return pinParam.Value;
            }
        }

        public bool FullLog
        {
            get
            {
                var configService = (ConfigService) _configService;
                if (configService.ConfigManager.GetParameter<ConfigOption>(CoreData.FullLogParamName) is var fullLogParam &&
                    fullLogParam is not null)
                {
                    // bool.Parse accepts only True or False, ignoring case and surrounding spaces,
                    // and throws FormatException for anything else. A missing parameter gives
                    // false.
                    return bool.Parse(fullLogParam.Value.ToString());
                }

                return false;
            }
        }

        /// <summary>
        /// Учитывает оплату кошельком, как скидку
        /// </summary>
        public bool WalletFiscalizeAsDiscount
        {
            get
            {
                var configService = (ConfigService) _configService;

                // Parsed the same way as FullLog, and an absent parameter means false;
                // LoyaltyFiscalizeAsDiscount below follows the same rule.
                if (configService.ConfigManager.GetParameter<ConfigOption>(CoreData.WalletFiscalizeAsDiscountParamName)
                        is var param && param is not null)
                {
                    return bool.Parse(param.Value.ToString());
                }

                return false;
            }
        }

        /// <summary>
        /// Учитывает оплату баллами, как скидку
        /// </summary>
        public bool LoyaltyFiscalizeAsDiscount
        {
            get
            {
                var configService = (ConfigService) _configService;

                if (configService.ConfigManager.GetParameter<ConfigOption>(CoreData.LoyaltyFiscalizeAsDiscountParamName)
                        is var param && param is not null)
                {
                    return bool.Parse(param.Value.ToString());
                }

                return false;
            }
        }

        public bool TryGetCredentials(out ICredentials credentials)
        {
            try
            {
                // Authentication uses the Pin getter, so a malformed PIN has already been replaced
                // by the default before this call.
                credentials = PluginContext.Operations.AuthenticateByPin(Pin);
                return credentials != null;
            }
            catch (System.Exception)
            {
                // Any exception from authentication is reported as an incorrect PIN and yields
                // false with null credentials. A null result returns false without any message.
                PluginContext.Operations.AddErrorMessage(UIResources.IncorrectPin, CoreData.InstanceFullName);
                credentials = null;
                return false;
            }
        }
    }
}
