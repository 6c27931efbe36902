/*
 * Holds the plugin's configuration parameters and reacts when they are saved. Initialize builds a
 * ConfigManager over five parameters at CoreData.ConfigPath and hooks its log and change events.
 * The constructor calls Initialize, so the handlers are live as soon as the service exists. When a
 * save arrives, a PIN change rechecks credentials through the settings helper. A URL, username or
 * password change drops the cached login and logs in again against the loyalty service, once per
 * save. Failures are shown to the user and rethrown to whoever raised the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using Get.Component.PluginConfigManager;
using Get.Component.PluginConfigManager.Events;
using Get.Front.BrataRex.Core;
using Get.Front.BrataRex.Data.Dto.HttpRequest;
using Get.Front.BrataRex.Data.Dto.HttpResponse;
using Get.Front.BrataRex.Data.Interfaces.Helpers;
using Get.Front.BrataRex.Data.Interfaces.Services;
using Get.Front.BrataRex.Exceptions;
using Get.Front.BrataRex.Extensions;
using Resto.Front.Api;
using Get.Front.BrataRex.Localization;
using Get.Front.BrataRex.Data.Dto.Core;
using Get.Front.BrataRex.Helpers;

namespace Get.Front.BrataRex.Services
{
    class ConfigService : IConfigService
    {
        /// <summary>
        /// These three are static, unlike Pin and FullLog, so every instance shares them. Username
        /// and password default to empty strings.
        /// </summary>
        internal static readonly ConfigParameter<string> BaseUrl = new ConfigParameter<string>(CoreData.BaseUrlParamName, CoreData.DefaultBaseUrl);
        internal static readonly ConfigParameter<string> Username = new ConfigParameter<string>(CoreData.UsernameParamName, string.Empty);
        internal static readonly ConfigParameter<string> Password = new ConfigParameter<string>(CoreData.PasswordParamName, string.Empty);
        
        internal readonly ConfigParameter<string> Pin = new ConfigParameter<string>(CoreData.PinParamName, CoreData.DefaultPin);
        /// <summary>
        /// Defaults to the last option of the boolean chooser in SettingsHelper.
        /// </summary>
        internal readonly ConfigParameter<ConfigOption> FullLog = new ConfigParameter<ConfigOption>(CoreData.FullLogParamName, SettingsHelper.DefaultChooserForBoolean.Last());
        internal ConfigManager ConfigManager;
        internal List<IBaseParameter> BaseParameters;

        private readonly ILoggerService _log;

        public ConfigService(ILoggerService logger)
        {
            _log = logger;

            Initialize();
        }

        public void Initialize()
        {
            BaseParameters = new List<IBaseParameter>
            {
                Pin, FullLog, BaseUrl, Username, Password
            };

            ConfigManager = new ConfigManager(CoreData.ConfigPath, CoreData.LoyaltyServiceName, BaseParameters);
            ConfigManager.LogMessage += OnLogMessagePrint;
            ConfigManager.ConfigurationChanged += OnConfigurationChanged;
        }

        /// <summary>
        /// Info messages go to the info log with a prefix. Every other level, warnings included, is
        /// logged as an error together with the event's exception.
        /// </summary>
        public void OnLogMessagePrint(object sender, (LogLevel level, string message, Exception exception) e)
        {
            if (e.level == LogLevel.Info)
            {
                _log.Info("[ConfigService] - " + e.message);
                return;
            }
            else
            {
                _log.Error(e.exception, "ConfigService", e.message);
            }
        }

        public void OnConfigurationChanged(object sender, ConfigurationSavedEventArgs e)
        {
            try
            {
                // Each changed parameter is logged before any check runs, so the change is
                // recorded even if a check below throws.
                e.ModifiedParameters.ForEach(item => _log.Warn($"[{nameof(ConfigService)}] - Update parametr {item}"));

                var settingsHelper = ServiceFactory.GetService<ISettingsHelper>();

                var isAuthorizationDone = false;
                var hasError = false;

                // URL, username and password share one re-authorization: after the first of them
                // is handled, the others are skipped through isAuthorizationDone.
                foreach (var modifiedParameter in e.ModifiedParameters)
                {
                    if (modifiedParameter.Name.Equals(CoreData.PinParamName))
                    {
                        // Only the success flag of TryGetCredentials matters here; the credentials
                        // it returns are discarded.
                        if (!settingsHelper.TryGetCredentials(out _))
                        {
                            hasError = true;
                            _log.Error("Incorrect authorization data after updating data in configuration settings.");
                        }
                    }

                    if (modifiedParameter.Name.Equals(CoreData.BaseUrlParamName) ||
                        modifiedParameter.Name.Equals(CoreData.UsernameParamName) ||
                        modifiedParameter.Name.Equals(CoreData.PasswordParamName))
                    {
                        if (isAuthorizationDone)
                        {
                            continue;
                        }

                        var httpCallService = ServiceFactory.GetService<IHttpCallService>();

                        // The cached token is cleared before logging in again, so no request
                        // carries a token obtained under the old URL or account.
                        httpCallService.RemoveLoginResponse();

                        var loyaltyService = ServiceFactory.GetService<ILoyaltyService>();

                        var response = loyaltyService.Authorization(new LoginRequest()
                        {
                            Username = settingsHelper.Username,
                            Password = settingsHelper.Password
                        });
                        // Authorization returns null when HttpCallService caught a network error
                        // or cancellation and returned default.
                        if (response == null)
                        {
                            hasError = true;
                            _log.Error("Incorrect base url or username or password after updating data in configuration settings.");
                        }

                        // This is set even when the login failed, so a failed login is not
                        // repeated for the other URL or credential parameters in the same save.
                        isAuthorizationDone = true;
                    }
                }

                // Runs after the loop, so the success notice appears once, when no modified
                // parameter gave an error.
                if (!hasError && e.ModifiedParameters.Any())
                {
                    PluginContext.Operations.AddNotificationMessage(UIResources.SettingsUpdatedSuccess, CoreData.InstanceFullName);
                }
            }
            catch (HttpCallerException ex)
            {
                PluginContext.Operations.AddErrorMessage(string.Format(UIResources.ErrorСheckingUpdatedSettings, ex.ErrorResponse.Message), CoreData.InstanceFullName);
                throw;
            }
            catch(Exception ex)
            {
                PluginContext.Operations.AddErrorMessage(string.Format(UIResources.ErrorСheckingUpdatedSettings, ex.Message), CoreData.InstanceFullName);
                throw;
            }
        }
    }
}
