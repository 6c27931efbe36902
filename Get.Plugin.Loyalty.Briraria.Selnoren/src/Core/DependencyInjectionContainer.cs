/*
 * Builds one static service provider for the plugin and hands out services from it. Initialize
 * must run before either GetService method, since both throw while the provider is null.
 * Initialize registers logging, helpers, processors, JSON options and a named HttpClient whose
 * setup reads PluginSettingsHelper. That setup delegate runs each time a client is created, not
 * during Initialize. A bad base address or a blank header therefore sets
 * PluginSettingsHelper.IsConfigValid to false at request time instead of throwing.
 */
using System;
using System.Net.Http;
using Get.Plugin.Loyalty.Briraria.Selnoren.Api;
using Get.Plugin.Loyalty.Briraria.Selnoren.Configuration;
using Get.Plugin.Loyalty.Briraria.Selnoren.Helpers;
using Get.Plugin.Loyalty.Briraria.Selnoren.Interfaces;
using Get.Plugin.Loyalty.Briraria.Selnoren.Processors;
using Get.Plugin.Loyalty.Briraria.Selnoren.Services;
using Microsoft.Extensions.DependencyInjection;
using Resto.Front.Api;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Core
{
    public static class DependencyInjectionContainer
    {
        private static IServiceProvider _serviceProvider;

        public static void Initialize()
        {
            var services = new ServiceCollection();

            // The factory runs on first resolve, so PluginContext.Log must be available by then.
            // Every log line gets a caller prefix from LogWrapper.
            services.AddSingleton<ILog>(_ => new LogWrapper(PluginContext.Log));
            services.AddSingleton<IConfigService, ConfigService>();
            services.AddSingleton<IOrderHelper, OrderHelper>();
            services.AddSingleton<IButtonService, ButtonService>();

            services.AddHttpClient("ApiClient", (sp, client) =>
            {
                var logger = sp.GetRequiredService<ILog>();

                // When this expires, PostAsync logs a cancellation and returns default.
                client.Timeout = TimeSpan.FromSeconds(30);

                ConfigureBaseAddress(client, logger, PluginSettingsHelper.BaseAddress);
                ConfigureDefaultHeaders(client, logger);
            });

            services.AddSingleton<IApiClient, ApiClient>();

            services.AddSingleton<IOrderHandler, Handler.OrderHandler>();

            // The interface below forwards to this concrete registration, so both resolve to one
            // shared instance rather than two.
            services.AddSingleton<ExternalOperationProcessor>(); 

            services.AddSingleton<Component.KioskExternalOperations.Models.Loyalty.ILoyaltyExternalOperationsProcessor>(sp =>
            {
                return sp.GetRequiredService<ExternalOperationProcessor>();
            });

            services.AddSingleton<IPaymentProcessor, PaymentProcessor>();
            services.AddSingleton<IPluginServicesInitializer, PluginServicesInitializer>();

            // These options are the ones injected into ApiClient's constructor.
            services.AddJsonOptions();

            _serviceProvider = services.BuildServiceProvider();
        }

        private static void ConfigureBaseAddress(HttpClient client, ILog logger, string baseAddress)
        {
            // A null or empty address leaves BaseAddress unset and does not touch IsConfigValid.
            if (!string.IsNullOrEmpty(baseAddress))
            {
                try
                {
                    // The trailing slash keeps the last path segment during relative resolution.
                    // Without it, a base path ending in /api resolves pos-orders to /pos-orders;
                    // with /api/ the result is /api/pos-orders.
                    client.BaseAddress = new Uri(baseAddress.EndsWith("/") ? baseAddress : baseAddress + "/");
                }
                catch (UriFormatException ex)
                {
                    PluginSettingsHelper.IsConfigValid = false;
                    logger.Error($"Invalid BaseAddress format: '{baseAddress}'. ApiClient will not work.", ex);
                }
            }
        }

        private static void ConfigureDefaultHeaders(HttpClient client, ILog logger)
        {
            try
            {
                // Every header is required. A blank one marks the config invalid, but the later
                // headers are still added. An Add that rejects a malformed value throws, which
                // skips the headers after it and lands in the catch below.
                AddHeaderIfNotNull("Authorization", PluginSettingsHelper.AuthorizationToken);
                AddHeaderIfNotNull("X-Merchant-ID", PluginSettingsHelper.XMerchantID);
                AddHeaderIfNotNull("X-Store-ID", PluginSettingsHelper.XStoreID);
                AddHeaderIfNotNull("X-Cash-ID", PluginSettingsHelper.XCashID);
                AddHeaderIfNotNull("Api-Version", PluginSettingsHelper.ApiVersion);
            }
            catch (Exception ex)
            {
                logger.Error($"{ex}");
                PluginSettingsHelper.IsConfigValid = false;
            }

            // Local method
            void AddHeaderIfNotNull(string name, string value)
            {
                // Whitespace-only values count as missing.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    client.DefaultRequestHeaders.Add(name, value);
                }
                else
                {
                    PluginSettingsHelper.IsConfigValid = false;
                }
            }
        }

        public static T GetService<T>()
        {
            // For an unregistered type this returns null, while GetService(Type) below throws
            // instead.
            if (_serviceProvider != null)
                return _serviceProvider.GetService<T>();

            throw new InvalidOperationException("DI container has not been initialized. Call DIContainer.Initialize before using it.");
        }

        public static object GetService(Type serviceType)
        {
            if (_serviceProvider != null)
                return _serviceProvider.GetRequiredService(serviceType);

            throw new InvalidOperationException("DI container has not been initialized.");
        }

        /// <summary>
        /// Disposing the provider also disposes the IDisposable singletons it created. If
        /// Initialize never ran, nothing happens.
        /// </summary>
        public static void Dispose()
        {
            if (_serviceProvider is IDisposable disposableProvider)
                disposableProvider.Dispose();
        }
    }
}
