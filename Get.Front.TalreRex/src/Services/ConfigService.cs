/*
 * Declares the plugin's seven settings (PIN, full logging, base URL, username, password and two
 * fiscalize-as-discount flags) and passes them to a ConfigManager created with
 * CoreData.ConfigPath. The constructor calls Initialize, which builds the manager and subscribes
 * two handlers: one forwards the manager's log messages to the logger service, and the other
 * validates saved changes. A changed PIN is checked through the settings helper's credentials. A
 * change to URL, username or password clears the HTTP token and retries authorization against the
 * loyalty service once. A success notification appears only when no check failed; any exception is
 * shown in the UI and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Get.Component.PluginConfigManager;
using Get.Component.PluginConfigManager.Events;
using Get.Front.TalreRex.Core;
using Get.Front.TalreRex.Data.Dto.HttpRequests;
using Get.Front.TalreRex.Data.Interfaces.Helpers;
using Get.Front.TalreRex.Data.Interfaces.Services;
using Get.Front.TalreRex.Extensions;
using Get.Front.BrataRex.Localization;
using Resto.Front.Api;

namespace Get.Front.TalreRex.Services
{
    /// <summary>
    ///     Сервис конфигураций плагина.
    /// </summary>
    internal class ConfigService : IConfigService
    {
        /// <summary>
        ///     Field for required config parameters.
        /// </summary>
        internal ConfigManager ConfigManager;

        /// <summary>
        ///     List of base parameters.
        /// </summary>
        internal List<IBaseParameter> BaseParameters;

        /// <summary>
        ///     Field for object <see cref="ILoggerService" />.
        /// </summary>
        private readonly ILoggerService _log;

        /// <summary>
        ///     Field for settings pin for start operation.
        /// </summary>
        internal readonly ConfigParameter<string> Pin = new ConfigParameter<string>(
                                                                                    CoreData.PinParamName,
                                                                                    CoreData
                                                                                        .DefaultPin);

        /// <summary>
        ///     Field dor full log.
        /// </summary>
        internal readonly ConfigParameter<ConfigOption> FullLog
            = new ConfigParameter<ConfigOption>(
                                                CoreData.FullLogParamName,
                                                new ConfigOption(
                                                                 false
                                                                     .ToString(),
                                                                 string
                                                                     .Empty),
                                                ConfigParameter<List<ConfigOption>>
                                                    .GetDefaultBooleanOptions());

        /// <summary>
        ///     Checkbox settings for tax calculation on the wallet.
        /// </summary>
        internal readonly ConfigParameter<ConfigOption> WalletFiscalizeAsDiscount = new ConfigParameter<ConfigOption>(
            CoreData.WalletFiscalizeAsDiscountParamName,
            new ConfigOption(
                             true.ToString(),
                             string.Empty),
            ConfigParameter<List<ConfigOption>>.GetDefaultBooleanOptions());

        /// <summary>
        ///     Checkbox settings for tax calculation on the loyalty.
        /// </summary>
        internal readonly ConfigParameter<ConfigOption> LoyaltyFiscalizeAsDiscount = new ConfigParameter<ConfigOption>(
            CoreData.LoyaltyFiscalizeAsDiscountParamName,
            new ConfigOption(
                             true.ToString(),
                             string.Empty),
            ConfigParameter<List<ConfigOption>>.GetDefaultBooleanOptions());

        /// <summary>
        ///     Field for settings bas url connection.
        /// </summary>
        internal readonly ConfigParameter<string> BaseUrl = new ConfigParameter<string>(CoreData.BaseUrlParamName,
                                                                                        CoreData
                                                                                            .DefaultBaseUrl);

        /// <summary>
        ///     Username for settings auth loyalty service.
        /// </summary>
        internal readonly ConfigParameter<string> Username = new ConfigParameter<string>(CoreData.UsernameParamName,
                                                                                         string.Empty);

        /// <summary>
        ///     Password for settings auth loyalty service.
        /// </summary>
        internal readonly ConfigParameter<string> Password = new ConfigParameter<string>(CoreData.PasswordParamName,
                                                                                         string.Empty,
                                                                                         true);

        /// <summary>
        ///     ctor
        /// </summary>
        /// <param name="logger">Object <see cref="ILoggerService" />.</param>
        public ConfigService(ILoggerService logger)
        {
            // Assigned before Initialize so the handlers subscribed there already have a logger
            // when the manager raises its first event.
            _log = logger;

            Initialize();
        }

        /// <summary>
        ///     Метод инициализации конфигураций.
        /// </summary>
        public void Initialize()
        {
            // Collects all seven setting fields declared above, so the capacity matches the count;
            // a setting left out of this list is not passed to the manager.
            BaseParameters = new List<IBaseParameter>(7) { Pin, FullLog, BaseUrl, Username, Password, WalletFiscalizeAsDiscount, LoyaltyFiscalizeAsDiscount };
            // The manager receives the configuration path, the localized loyalty service name and
            // the parameter list, and it raises both events handled below.
            ConfigManager  = new ConfigManager(
                                               CoreData.ConfigPath,
                                               UIResources.LoyaltyServiceName,
                                               BaseParameters);

            // Handlers are attached only after the manager is constructed, so anything it raised
            // while being constructed does not reach them.
            ConfigManager.LogMessage          += OnLogMessagePrint;
            ConfigManager.ConfigurationChanged += OnConfigurationChanged;
        }

        /// <summary>
        ///     Print log's handler.
        /// </summary>
        /// <param name="sender"> Source.</param>
        /// <param name="e">      Log's data.</param>
        public void OnLogMessagePrint(
            object                                                     sender,
            (Get.Component.PluginConfigManager.LogLevel level, string message, Exception exception) e)
        {
            // Only the Info level is logged as information, with a class-name prefix; every other
            // level the manager reports goes to Error together with the tuple's exception.
            if (e.level == Get.Component.PluginConfigManager.LogLevel.Info)
            {
                _log.Info($"[{nameof(ConfigService)}] - {e.message}");
            }
            else
            {
                _log.Error(e.exception, nameof(ConfigService), e.message);
            }
        }

        /// <summary>
        ///     Updated config's handler.
        /// </summary>
        /// <param name="sender"> Source.</param>
        /// <param name="e">      ConfigurationSavedEventArgs's data.</param>
        public void OnConfigurationChanged(
            object                  sender,
            ConfigurationSavedEventArgs e)
        {
            // Any exception from validation or notification is shown to the user in the catch
            // block and then rethrown to the manager.
            try
            {
                // Every modified parameter is first logged at warning level through its string
                // form, before any check runs.
                e.ModifiedParameters.ForEach(
                                             item => _log.Warn($"[{nameof(ConfigService)}] - Update parametr {item}"));

                // Resolved from the factory on each event; it supplies the username, password and
                // credential check used below.
                var settingsHelper = ServiceFactory.GetService<ISettingsHelper>();

                // Limits authorization to one attempt per event. Example: saving a new username
                // and password together gives two modified parameters; the first one met in the
                // list triggers Authorization with both current values, and the second is skipped.
                var          isConnection                                            = false;
                // Set by any failed check below; in this handler its only effect is to keep the
                // success notification from being shown.
                var          shouldRevertParameters                                  = false;

                // Проверка измененных параметров
                foreach (var parameter in e.ModifiedParameters)
                {
                    // Выполняем с параметром PIN
                    if (parameter.Name.Equals(CoreData.PinParamName))
                    {
                        // Проверяем первый элемент вкладки авторизация для возможности работы плагина
                        // Второй элемент это то, что PIN код должен пройти авторизацию в системе Resto
                        if (!settingsHelper.TryGetCredentials(out var _))
                        {
                            // A PIN change counts as failed when the settings helper cannot
                            // produce credentials; the continue skips the URL and credential
                            // checks, which do not apply to the PIN.
                            shouldRevertParameters = true;
                            _log.Error(
                                       "Incorrect authorization data after updating data in configuration settings.");
                        }

                        continue;
                    }

                    // Any parameter other than the PIN, base URL, username or password, such as
                    // full logging or the fiscalize flags, needs no validation.
                    if (!parameter.Name.Equals(CoreData.BaseUrlParamName) &&
                        !parameter.Name.Equals(CoreData.UsernameParamName) &&
                        !parameter.Name.Equals(CoreData.PasswordParamName))
                    {
                        continue;
                    }

                    if (isConnection)
                    {
                        // Если соединение через метод Authorization уже пытались использовать, то более его не запускаем
                        continue;
                    }

                    // Выполняем с первым из указанных параметров -> BaseUrlParamName, UsernameParamName, PasswordParamName
                    // Удаляем данные ключи для авторизации
                    ServiceFactory.GetService<IHttpCallService>().RemoveAuthorizationToken();

                    // Runs right after the stored token was cleared, so the request is built
                    // without the previous token; the credentials come from the settings helper
                    // rather than from the event's parameter.
                    var resp = ServiceFactory.GetService<ILoyaltyService>().Authorization(
                        new AuthorizationRequest
                            { Username = settingsHelper.Username, Password = settingsHelper.Password });

                    // Проверяем запрошенные данные авторизации
                    if (resp == default)
                    {
                        // A default response is taken as a failed authorization for the whole URL,
                        // username and password group.
                        shouldRevertParameters = true;
                        _log.Error(
                                   "Incorrect base url or username or password" +
                                   " after updating data in configuration settings.");
                    }

                    // Set whether or not the attempt succeeded, so a failure is reported once
                    // rather than once per changed parameter.
                    isConnection = true;
                }

                // The Any check keeps an event with no modified parameters from showing a success
                // message.
                if (!shouldRevertParameters && e.ModifiedParameters.Any())
                {
                    // Отображаем уведомление об успешном обновлении настроек
                    PluginContext.Operations.AddNotificationMessage(
                                                                    UIResources
                                                                        .SettingsUpdatedSuccess,
                                                                    CoreData
                                                                        .InstanceFullName);
                }
            }
            catch (Exception ex)
            {
                // The exception's message is inserted into the localized error text shown in the
                // front UI.
                PluginContext.Operations.AddErrorMessage(
                                                         string.Format(UIResources.PluginSettingsUpdatingError, ex.Message),
                                                         CoreData.InstanceFullName);

                // Rethrowing with a bare throw keeps the original stack trace for the code that
                // raised the event.
                throw;
            }
        }
    }
}
