/*
 * Holds the plugin's configuration in two static classes. PluginConfigHelper gives the plugin's
 * name, folder, version and config file path, plus the key strings under which settings are
 * stored. PluginSettingsHelper reads each setting anew on every access. It resolves ConfigService
 * from the container, takes the value from its ConfigManager, and falls back to the service's own
 * value when that entry is missing or empty. GetConfigErrors validates those readings.
 * CheckModifiedParams then refreshes the HTTP clients and tag checks and stores the outcome in the
 * shared static IsConfigValid. CheckConfigValid later reports that flag.
 */
using System.Reflection;
using Get.Plugin.SmartScanner.Core;
using Get.Plugin.SmartScanner.Interfaces;
using Resto.Front.Api;

namespace Get.Plugin.SmartScanner.Helpers
{
    public class PluginConfigHelper
    {
        internal static string PluginName => SmartScannerPlugin.PluginName;
        internal static string PluginPath => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        internal static string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();
        /// <summary>
        /// For a plugin named P this gives "P.Config", and ConfigPath becomes "P.Config.json"
        /// inside the host's configs directory.
        /// </summary>
        internal static string ConfigName => $"{PluginName}.Config";
        internal static string ConfigPath => Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), ConfigName + ".json");
        /// <summary>
        /// Keys built with nameof equal the property names; for example, ApiKeyName is "ApiKey".
        /// Renaming a property therefore changes the key under which its value is looked up.
        /// </summary>
        internal static string FullLogParamName => nameof(PluginSettingsHelper.FullLog);
        public static string ApiKeyName => nameof(PluginSettingsHelper.ApiKey);
        /// <summary>
        /// This key is a fixed literal, unlike the others, so it does not follow the property name
        /// MenuExportTimeoutMinutes.
        /// </summary>
        public static string MenuExportTimeoutMinutesName => "ExportTimeout";
        public static string BaseAddressName => nameof(PluginSettingsHelper.BaseAddress);
        public static string SmartScannerAppPathName => nameof(PluginSettingsHelper.SmartScannerAppPath);
        public static string AlcoholTagIdName => nameof(PluginSettingsHelper.AlcoholTagId);
        public static string PortionAlcoholTagIdName => nameof(PluginSettingsHelper.PortionAlcoholTagId);
        public static string CocktailTagIdName => nameof(PluginSettingsHelper.CocktailTagId);
        public static string PasswordServerApiName => nameof(PluginSettingsHelper.PasswordServerApi);
        public static string BaseAddressServerApiName => nameof(PluginSettingsHelper.BaseAddressServerApi);
        public static string LoginServerApiName => nameof(PluginSettingsHelper.LoginServerApi);
    }

    public class PluginSettingsHelper
    {
        /// <summary>
        /// bool.ToString gives "True" and "False", so the two options pair "True" with "0" and
        /// "False" with "1".
        /// </summary>
        public static List<Component.PluginConfigManager.ConfigOption> DefaultChooserForBoolean => new List<Component.PluginConfigManager.ConfigOption>(2) { new(true.ToString(), "0"), new(false.ToString(), "1") };

        public static bool FullLog
        {
            get
            {
                var result = ((Services.ConfigService)DependencyInjectionContainer.ResolveService<IConfigService>())
                    .ConfigManager.GetParameter<Component.PluginConfigManager.ConfigOption>(PluginConfigHelper.FullLogParamName);
                // A missing parameter means false. Otherwise bool.Parse accepts only "True" or
                // "False", ignoring case and surrounding spaces, and throws FormatException on
                // anything else.
                return result != null && bool.Parse(result.Value.ToString());
            }
        }

        public static string ApiKey
        {
            get
            {
                var configService = (Services.ConfigService)DependencyInjectionContainer.ResolveService<IConfigService>();

                var result = configService
                    .ConfigManager.GetParameter<string>(PluginConfigHelper.ApiKeyName);

                // Both a missing entry and an empty string fall back to the service's own ApiKey.
                // LoginServerApi, BaseAddressServerApi and BaseAddress use the same rule.
                if (result == null || string.IsNullOrEmpty(result.Value))
                    return configService.ApiKey.Value;
                else
                    return result.Value;
            }
        }

        public static string LoginServerApi
        {
            get
            {
                var configService = (Services.ConfigService)DependencyInjectionContainer.ResolveService<IConfigService>();

                var result = configService
                    .ConfigManager.GetParameter<string>(PluginConfigHelper.LoginServerApiName);

                if (result == null || string.IsNullOrEmpty(result.Value))
                    return configService.LoginServerApi.Value;
                else
                    return result.Value;
            }
        }

        public static string BaseAddressServerApi
        {
            get
            {
                var configService = (Services.ConfigService)DependencyInjectionContainer.ResolveService<IConfigService>();

                var result = configService
                    .ConfigManager.GetParameter<string>(PluginConfigHelper.BaseAddressServerApiName);

                if (result == null || string.IsNullOrEmpty(result.Value))
                    return configService.BaseAddressServerApi.Value;
                else
                    return result.Value;
            }
        }
        public static string PasswordServerApi
        {
            get
            {
                var configService = (Services.ConfigService)DependencyInjectionContainer.ResolveService<IConfigService>();

                // Берём из plugin config, если есть; иначе из runtime-конфига плагина
                var raw = configService.ConfigManager
                              .GetParameter<string>(PluginConfigHelper.PasswordServerApiName)?.Value;
                // Unlike the getters that use IsNullOrEmpty, this one also treats a
                // whitespace-only value as missing before falling back.
                if (string.IsNullOrWhiteSpace(raw))
                    raw = configService.PasswordServerApi?.Value;

                // Returns empty instead of hashing, so GetConfigErrors still reports the password
                // as missing.
                if (string.IsNullOrWhiteSpace(raw))
                    return string.Empty;

                // Хэшируем открытый текст
                return ToSha1(raw);
            }
        }

        /// <summary> Делает SHA1 от входной строки как UTF8-байты. </summary>
        private static string ToSha1(string input)
        {
            // SHA1 yields 20 bytes. Each byte is written as two lowercase hex digits (0x0A becomes
            // "0a"), giving a 40-character string.
            using (var sha1 = System.Security.Cryptography.SHA1.Create())
            {
                var bytes = System.Text.Encoding.UTF8.GetBytes(input);
                var hash = sha1.ComputeHash(bytes);

                var sb = new System.Text.StringBuilder(hash.Length * 2);
                foreach (var b in hash) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }


        public static Guid PortionAlcoholTagId
        {
            get
            {
                var configService = (Services.ConfigService)DependencyInjectionContainer.ResolveService<IConfigService>();

                var result = configService
                    .ConfigManager.GetParameter<Guid>(PluginConfigHelper.PortionAlcoholTagIdName);

                // Falls back only when the entry is missing. A stored Guid.Empty is returned as it
                // is, and GetConfigErrors then reports it. CocktailTagId and AlcoholTagId behave
                // the same way.
                if (result == null)
                    return configService.PortionAlcoholTagId.Value;
                else
                    return result.Value;
            }
        }

        public static Guid CocktailTagId
        {
            get
            {
                var configService = (Services.ConfigService)DependencyInjectionContainer.ResolveService<IConfigService>();

                var result = configService
                    .ConfigManager.GetParameter<Guid>(PluginConfigHelper.CocktailTagIdName);

                if (result == null)
                    return configService.CocktailTagId.Value;
                else
                    return result.Value;
            }
        }


        public static Guid AlcoholTagId
        {
            get
            {
                var configService = (Services.ConfigService)DependencyInjectionContainer.ResolveService<IConfigService>();

                var result = configService
                    .ConfigManager.GetParameter<Guid>(PluginConfigHelper.AlcoholTagIdName);

                if (result == null)
                    return configService.AlcoholTagId.Value;
                else
                    return result.Value;
            }
        }

        public static int MenuExportTimeoutMinutes
        {
            get
            {
                var result = ((Services.ConfigService)DependencyInjectionContainer.ResolveService<IConfigService>())
                    .ConfigManager.GetParameter<int>(PluginConfigHelper.MenuExportTimeoutMinutesName);

                // There is no service-level fallback here; a missing entry means 0.
                if (result == null)
                    return 0;
                else
                    return result.Value;
            }
        }

        public static string BaseAddress
        {
            get
            {
                var configService = (Services.ConfigService)DependencyInjectionContainer.ResolveService<IConfigService>();

                var result = configService
                    .ConfigManager.GetParameter<string>(PluginConfigHelper.BaseAddressName);

                if (result == null || string.IsNullOrEmpty(result.Value))
                    return configService.BaseAddress.Value;
                else
                    return result.Value;
            }
        }

        public static string SmartScannerAppPath
        {
            get
            {
                var configService = (Services.ConfigService)DependencyInjectionContainer.ResolveService<IConfigService>();

                var raw = configService.ConfigManager
                              .GetParameter<string>(PluginConfigHelper.SmartScannerAppPathName)?.Value;
                // Whitespace-only counts as missing, and the service default is used instead.
                if (string.IsNullOrWhiteSpace(raw))
                    raw = configService.SmartScannerAppPath.Value;

                // GetFullPath resolves a relative path against the process's current directory.
                // For example, "app/x.exe" with current directory C:\Work becomes
                // "C:\Work\app\x.exe". If both values are null, Trim throws, and that exception is
                // caught below as well.
                try
                {
                    // Нормализуем: относительный -> полный, слэши -> обратные
                    return System.IO.Path.GetFullPath(raw.Trim())
                                         .Replace('/', '\\');
                }
                catch (Exception ex)
                {
                    // Лучше не маскировать ошибку дефолтом, а сообщить пользователю
                    PluginContext.Log.Error($"Invalid SmartScannerAppPath: {raw}", ex);
                    // This message appears on every read of an invalid path, including each
                    // validation pass through GetConfigErrors.
                    PluginContext.Operations.AddErrorMessage(
                        "Некорректный путь SmartScannerAppPath",
                        PluginConfigHelper.PluginName);

                    // Возврат дефолта как крайний случай
                    return configService.SmartScannerAppPath.Value;
                }
            }
        }

        public static List<Component.PluginConfigManager.Events.ModifiedParameter> ModifiedParameters { get; set; } = new();


        /// <summary>
        /// Shared across the plugin. It starts as true, CheckModifiedParams rewrites it on each
        /// call, and CheckConfigValid returns it when there are no field errors.
        /// </summary>
        public static bool IsConfigValid = true;

        /// <summary>
        /// First checks the settings' values. Only when they pass does it rebuild both HTTP clients
        /// and check the tag ids, and it caches the combined result in IsConfigValid. IsOnlyApi
        /// skips the scanner-app path check and adds a menu-export line to the user message.
        /// </summary>
        public static bool CheckModifiedParams(bool IsOnlyApi = false)
        {
            try
            {
                var errors = GetConfigErrors(IsOnlyApi);

                // Если есть ошибки, выводим их и отменяем выполнение
                if (errors.Any())
                {
                    string errorMessage = "Некорректные значения: " + string.Join(", ", errors) + " в конфигурационном файле плагина." + (IsOnlyApi ? "\nНе удалось выгрузить меню. " : "") + "Для устранения ошибки внесите корректные данные в: Дополнения -> SmartScannerPlugin -> Настройки.";
                    string logMessage = "Configuration validation failed: " + string.Join(", ", errors) + ". Failed to export menu. Please correct the settings in Add-ons -> SmartScannerPlugin -> Settings.";

                    PluginContext.Operations.AddErrorMessage(errorMessage, PluginConfigHelper.PluginName);
                    PluginContext.Log.Error(logMessage);
                    // Field errors mark the config invalid before any client is touched.
                    IsConfigValid = false;
                    return false;
                }
                var apiClient = DependencyInjectionContainer.ResolveService<Interfaces.IApiClient>();
                var apiClientiiko = DependencyInjectionContainer.ResolveService<Interfaces.IApiClientiikoServer>();
                var menuSyncService = DependencyInjectionContainer.ResolveService<Interfaces.IMenuSyncService>();
                // The && chain short-circuits. If the first client fails to update, the second
                // client and the tag check are not run.
                IsConfigValid = (apiClient.UpdateHttpClient() && apiClientiiko.UpdateHttpClient() && menuSyncService.ValidateRequiredTagIds(false));
                // The product-info timer is refreshed whether or not the checks above passed.
                menuSyncService.UpdateSendProductInfoTimer();
                return IsConfigValid;
            }
            catch (Exception ex)
            {
                // Any exception, including one raised while resolving a service, marks the config
                // invalid.
                IsConfigValid = false;
                // Обработка любых исключений
                PluginContext.Operations.AddErrorMessage("Ошибка в CheckModifiedParams", ex.Message);
                PluginContext.Log.Error("Error in CheckModifiedParams", ex);
                return false;
            }
        }

        /// <summary>
        /// Reports validity without rebuilding clients. Field errors give false but leave
        /// IsConfigValid unchanged. With no field errors it returns the flag last set by
        /// CheckModifiedParams, or true if that has never run.
        /// </summary>
        public static bool CheckConfigValid(bool IsOnlyApi = false)
        {
            var errors = GetConfigErrors(IsOnlyApi);

            // Если есть ошибки, выводим их и отменяем выполнение
            if (errors.Any())
            {
                string errorMessage = "Некорректные значения: " + string.Join(", ", errors) + " в конфигурационном файле плагина." + (IsOnlyApi ? "\nНе удалось выгрузить меню. " : "") + "Для устранения ошибки внесите корректные данные в: Дополнения -> SmartScannerPlugin -> Настройки.";
                string logMessage = "Configuration validation failed: " + string.Join(", ", errors) + ". Failed to export menu. Please correct the settings in Add-ons -> SmartScannerPlugin -> Settings.";

                PluginContext.Operations.AddErrorMessage(errorMessage, PluginConfigHelper.PluginName);
                PluginContext.Log.Error(logMessage);
                return false;
            }
            return IsConfigValid;

        }

        /// <summary>
        /// Reads each setting through its getter, so the same fallbacks apply, and returns the
        /// names of the settings that are empty or invalid. An empty list means every check passed.
        /// </summary>
        private static List<string> GetConfigErrors(bool IsOnlyApi)
        {
            try
            {
                var config = (Services.ConfigService)DependencyInjectionContainer.ResolveService<IConfigService>();

                // The scanner app path is checked as SmartScannerAppPath gives it at runtime, with
                // its fallback and normalisation.
                string smartScannerAppPath = SmartScannerAppPath;

                int timeout = config.ConfigManager
                    .GetParameter<int>(PluginConfigHelper.MenuExportTimeoutMinutesName)?.Value ?? 0;
                var errors = new List<string>();
                if (string.IsNullOrEmpty(BaseAddressServerApi))
                    errors.Add(nameof(BaseAddressServerApi));
                if (string.IsNullOrEmpty(LoginServerApi))
                    errors.Add(nameof(LoginServerApi));
                if (string.IsNullOrEmpty(PasswordServerApi))
                    errors.Add(nameof(PasswordServerApi));
                if (string.IsNullOrEmpty(BaseAddress))
                    errors.Add(nameof(BaseAddress));
                if (string.IsNullOrEmpty(ApiKey))
                    errors.Add(nameof(ApiKey));
                // A scanner app missing from disk counts as an error only when IsOnlyApi is false,
                // so an API-only check ignores it.
                if (System.IO.File.Exists(smartScannerAppPath) == false || smartScannerAppPath == null)
                {
                    if (!IsOnlyApi)
                        errors.Add(nameof(SmartScannerAppPath));
                }
                // An empty Guid here comes either from a stored empty value or from an empty
                // service default.
                if (AlcoholTagId == Guid.Empty)
                    errors.Add(nameof(AlcoholTagId));
                if (CocktailTagId == Guid.Empty)
                    errors.Add(nameof(CocktailTagId));
                if (PortionAlcoholTagId == Guid.Empty)
                    errors.Add(nameof(PortionAlcoholTagId));



                return errors;
            }
            catch (Exception ex)
            {
                // On an exception the list comes back empty. Callers then see no field errors and
                // carry on with their own checks.
                PluginContext.Log.Info($"{ex}");
                PluginContext.Operations.AddErrorMessage("Непредвиденная ошибка. Подробности смотри в логе плагина ", SmartScannerPlugin.PluginName);
                return new List<string>();
            }
        }
    }
}
