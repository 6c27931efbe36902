/*
 * Holds the plugin's single dependency-injection container, which Initialize must build before
 * GetService is used. Every service and helper is registered as a singleton, so each is created
 * once on first request and then shared; constructor parameters, such as those DialogHelper takes,
 * are filled from the same container.
 */
using Get.Front.BrataRex.Data.Interfaces.Helpers;
using Get.Front.BrataRex.Data.Interfaces.Services;
using Get.Front.BrataRex.Helpers;

using System;

using Microsoft.Extensions.DependencyInjection;

using Resto.Front.Api;

namespace Get.Front.BrataRex.Services {
    public static class ServiceFactory {
        private static IServiceProvider _serviceProvider;

        public static void Initialize() {
            ServiceCollection serviceCollection = new ServiceCollection();
            // The logger wraps PluginContext.Log, read when the logger is first resolved.
            serviceCollection.AddSingleton<ILoggerService>(_ => new LogService(PluginContext.Log));
            serviceCollection.AddSingleton<IConfigService, ConfigService>();
            serviceCollection.AddSingleton<ICustomDataService, CustomDataService>();

            serviceCollection.AddSingleton<ISettingsHelper, SettingsHelper>();
            serviceCollection.AddSingleton<IHttpCallService, HttpCallService>();
            serviceCollection.AddSingleton<IHttpCallHelper, HttpCallHelper>();
            serviceCollection.AddSingleton<ILoyaltyHelper, LoyaltyHelper>();
            serviceCollection.AddSingleton<ILoyaltyService, LoyaltyService>();
            serviceCollection.AddSingleton<IOrderHelper, OrderHelper>();
            serviceCollection.AddSingleton<IDialogHelper, DialogHelper>();
            serviceCollection.AddSingleton<IPrintHelper, PrintHelper>();
            serviceCollection.AddSingleton<IReportHelper, ReportHelper>();
            serviceCollection.AddSingleton<IPaymentProcessorHelper, PaymentProcessorHelper>();
            // Calling Initialize again replaces the provider, and later lookups get new instances.
            _serviceProvider = serviceCollection.BuildServiceProvider();
        }

        /// <summary>
        /// An unregistered type yields null rather than an exception; only a container that was
        /// never initialized throws.
        /// </summary>
        public static T GetService<T>() {
            if (_serviceProvider != null) {
                return _serviceProvider.GetService<T>();
            }

            throw new InvalidOperationException("DI container has not been initialized. Call DIContainer.Initialize before using it.");
        }
    }
}
