/*
 * Holds one static Microsoft dependency injection provider for the plugin. Initialize registers
 * every helper and service as a singleton and builds the provider. GetService resolves from it, so
 * Initialize must run first or GetService throws InvalidOperationException. A second Initialize
 * replaces the provider, and objects resolved earlier are not shared with it.
 */
using Get.Front.TalreRex.Data.Interfaces.Helpers;
using Get.Front.TalreRex.Data.Interfaces.Services;
using Get.Front.TalreRex.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Resto.Front.Api;
using System;

namespace Get.Front.TalreRex.Services
{
    public static class ServiceFactory
    {
        private static IServiceProvider _serviceProvider;

        public static void Initialize()
        {
            var services = new ServiceCollection();

            services.AddSingleton<ISettingsHelper, SettingsHelper>();
            // A factory wraps PluginContext.Log, so the log is read when the logger is first
            // resolved, not at registration.
            services.AddSingleton<ILoggerService>(_ => new LogService(PluginContext.Log));
            services.AddSingleton<IConfigService, ConfigService>();
            services.AddSingleton<ICustomDataService, CustomDataService>();
            services.AddSingleton<IHttpCallService, HttpCallService>();
            services.AddSingleton<ILoyaltyService, LoyaltyService>();
            services.AddSingleton<ILoyaltyServiceHelper, LoyaltyServiceHelper>();
            services.AddSingleton<IOrderHelper, OrderHelper>();
            services.AddSingleton<IPaymentProcessorHelper, PaymentProcessorHelper>();
            services.AddSingleton<IDialogHelper, DialogHelper>();
            services.AddSingleton<IClientHelper, ClientHelper>();
            services.AddSingleton<IHttpCallHelper, HttpCallHelper>();

            _serviceProvider = services.BuildServiceProvider();
        }

        public static T GetService<T>()
        {
            if (_serviceProvider != null)
            {
                // For a type that is not registered this returns default(T) rather than throwing.
                return _serviceProvider.GetService<T>();
            }

            throw new InvalidOperationException("DI container has not been initialized. Call DIContainer.Initialize before using it.");
        }
    }
}
