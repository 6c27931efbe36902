/*
 * Serves as the plugin's entry point: the constructor initializes the dependency container,
 * resolves the services initializer from it and starts it, then posts a startup notification.
 * Startup exceptions are caught, shown as an error message and logged instead of propagating;
 * Dispose releases the container.
 */
using System;
using System.Reactive.Subjects;
using Get.Plugin.Loyalty.Briraria.Selnoren.Core;
using Get.Plugin.Loyalty.Briraria.Selnoren.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Payments;

// ReSharper disable once CheckNamespace
namespace Get.Plugin.Loyalty.Briraria.Selnoren
{
    [PluginLicenseModuleId(21016318)]
    // ReSharper disable once UnusedMember.Global
    public class SelnorenLoyaltyPlugin : IFrontPlugin
    {
        public const string ExternalDataKey = "SelnorenLoyaltyPluginKey";
        public const string PluginName = "SelnorenLoyaltyPlugin";

        public SelnorenLoyaltyPlugin()
        {
            try
            {
                // Runs first because the initializer below is resolved from this container.
                DependencyInjectionContainer.Initialize();

                var pluginServices = DependencyInjectionContainer.GetService<IPluginServicesInitializer>();
                
                pluginServices.Start();

                PluginContext.Operations.AddNotificationMessage(string.Format(Properties.Resources.PluginStarted, PluginName), PluginName);
            }
            catch (Exception x)
            {
                PluginContext.Operations.AddErrorMessage(Properties.Resources.PluginStartupError, PluginName);
                PluginContext.Log.Error("Got exception in " + nameof(SelnorenLoyaltyPlugin), x);
            }
        }
        
        /// <summary>
        /// Static and settable, so one payment type value is shared by every reader in the process.
        /// </summary>
        public static IPaymentType PaymentType { get; set; }

        public void Dispose()
        {
            DependencyInjectionContainer.Dispose();
        }
    }
}
