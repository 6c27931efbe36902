/*
 * Reads the plugin's configuration values through the config service's manager and reports bad
 * values to the user with front API error messages. The base URL falls back to a default and an
 * invalid PIN falls back to the config service's own PIN. An empty username or password is
 * reported but returned as an empty string. TryGetCredentials uses the PIN getter to authenticate
 * a cashier. Every property reads the configuration anew on each access, so an error message can
 * be shown again on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Security;
using Get.Component.PluginConfigManager;
using Get.Front.BrataRex.Core;
using Get.Front.BrataRex.Data.Interfaces.Helpers;
using Get.Front.BrataRex.Data.Interfaces.Services;
using Get.Front.BrataRex.Localization;
using Get.Front.BrataRex.Services;

namespace Get.Front.BrataRex.Helpers {

    /// <inheritdoc/>
    class SettingsHelper : ISettingsHelper {


        private readonly ILoggerService _log;
        private readonly IConfigService _configService;


        public SettingsHelper(ILoggerService loggerService, IConfigService configService) {
            _log = loggerService;           
            _configService = configService;
        }


        /// <summary>
        /// возвращает список значений для чузера из типа Bool
        /// </ summary>
        internal static List<ConfigOption> DefaultChooserForBoolean {
            get {
                // Builds a new two-item list on each access, pairing the text of true and false
                // with option values "0" and "1".
                return new List<ConfigOption>()
                {
                    new ConfigOption(true.ToString(), "0"),
                    new ConfigOption(false.ToString(), "1"),
                };
            }
        }



        /// <inheritdoc/>
        public string BaseUrl {
            get {
                ConfigParameter<string>? baseUrlParameter = ((ConfigService)_configService).ConfigManager.GetParameter<string>(CoreData.BaseUrlParamName);

                
                // A missing parameter and an empty value are treated alike: both show an error and
                // yield the default URL.
                if (baseUrlParameter == null || string.IsNullOrEmpty(baseUrlParameter.Value)) {
                    // выводим текст ошибки
                    PluginContext.Operations.AddErrorMessage(UIResources.IncorrectBaseUrlSetDefault, CoreData.InstanceFullName);

                    // возвращаем адрес по умолчанию
                    return CoreData.DefaultBaseUrl;
                } else {
                    return baseUrlParameter.Value;
                }
            }
        }



        /// <inheritdoc/>
        public string Username {
            get {
                // считываем имя пользователя
                ConfigParameter<string>? username = ((ConfigService)_configService).ConfigManager.GetParameter<string>(CoreData.UsernameParamName);

                // если имя пользователя не задано выводим ошибку
                if (string.IsNullOrEmpty(username.Value)) {
                    PluginContext.Operations.AddErrorMessage(UIResources.IncorrectUsernameInConfig, CoreData.InstanceFullName);
                }

                // A null value is returned as an empty string, after the error message has been
                // shown.
                return username.Value ?? string.Empty;
            }
        }



        /// <inheritdoc/>
        public string Password {
            get {
                ConfigParameter<string>? password = ((ConfigService)_configService).ConfigManager.GetParameter<string>(CoreData.PasswordParamName);

                // если пароль не задан выводим ошибку
                if (string.IsNullOrEmpty(password.Value)) {
                    PluginContext.Operations.AddErrorMessage(UIResources.IncorrectPasswordInConfig, CoreData.InstanceFullName);
                }

                return password.Value ?? string.Empty;
            }
        }



        /// <inheritdoc/>
        public string Pin {
            get {
                ConfigService service = (ConfigService)_configService;
                ConfigParameter<string>? pin = service.ConfigManager.GetParameter<string>(CoreData.PinParamName);

                // проверка на формат пин-кода в целом, пин-код должен состоять из цифр
                if (!pin.Value.All(char.IsDigit)) {
                    PluginContext.Operations.AddErrorMessage(UIResources.IncorrectPinFormatSetDefault, CoreData.InstanceFullName);

                    // и сетим предыдущий, если не смогли достать
                    return service.Pin.Value;
                }

                return pin.Value;
            }
        }



        /// <inheritdoc/>
        public bool FullLog {
            get {
                ConfigParameter<ConfigOption>? config = ((ConfigService)_configService).ConfigManager.GetParameter<ConfigOption>(CoreData.FullLogParamName);
                // A missing parameter means false; bool.Parse accepts only true or false text,
                // ignoring case and surrounding spaces, and throws on anything else.
                return config != null && bool.Parse(config.Value.ToString());
            }
        }



        /// <summary>
        /// Попытаться получить учетные данные кассира по его пин-коду из конфигурационного параметра.
        /// </summary>        
        public bool TryGetCredentials(out ICredentials credentials) {
            try {
                // Reading Pin here can itself show a format error before authentication is tried.
                credentials = PluginContext.Operations.AuthenticateByPin(Pin);
                return credentials is not null;
            } catch (Exception) {
                // Any exception from authentication is turned into an error message and a false
                // result with null credentials.
                PluginContext.Operations.AddErrorMessage(UIResources.IncorrectPin, CoreData.InstanceFullName);
                credentials = null;
                return false;
            }
        }

    }
}
