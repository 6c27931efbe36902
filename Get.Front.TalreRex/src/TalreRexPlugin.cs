/*
 * Serves as the plugin's entry point. The constructor forces the en-US culture, initializes
 * ServiceFactory and creates the order tracker, button operations and two payment systems. It
 * pushes each resulting IDisposable onto a stack and then announces the start with the version.
 * Dispose pops that stack, so components are released in reverse order of registration.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Get.Front.TalreRex.Core;
using Get.Front.TalreRex.Data.Interfaces.Helpers;
using Get.Front.TalreRex.Data.Interfaces.Services;
using Get.Front.BrataRex.Localization;
using Get.Front.TalreRex.Services;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace Get.Front.TalreRex
{
    /// <summary>
    ///     Talrerex plugin main class.
    /// </summary>
    [PluginLicenseModuleId(21092208)]
    public class TalreRexPlugin : IFrontPlugin
    {
        /// <summary>
        ///     List of registered operations.
        /// </summary>
        private readonly Stack<IDisposable> _subscriptions = new Stack<IDisposable>();

        /// <summary>
        ///     ctor plugin.
        /// </summary>
        public TalreRexPlugin()
        {
            // Устанавливаем культуру для ВВ плагина.
            CultureInfo.CurrentCulture                = new CultureInfo("en-US");
            // Setting both the current and the default thread cultures also covers threads created
            // later; with en-US, 1.5 formats as 1.5 rather than 1,5.
            CultureInfo.DefaultThreadCurrentCulture   = new CultureInfo("en-US");
            CultureInfo.CurrentUICulture              = new CultureInfo("en-US");
            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-US");

            // Must run before the components below are created, because services in this plugin
            // resolve one another through ServiceFactory.GetService.
            ServiceFactory.Initialize();

            // Добавление регистрации методов расчета
            _subscriptions.Push(new OrderTracker());
            // Добавление регистрации методов для кнопок регистрации оплаты лоялькой и кошельком
            _subscriptions.Push(new ButtonOperations());
            // Добавление регистрации платежной системы лояльки
            _subscriptions.Push(PluginContext.Operations.RegisterPaymentSystem(new PaymentProcessorLoyalty()));
            // Добавление регистрации платежной системы кошелька
            _subscriptions.Push(PluginContext.Operations.RegisterPaymentSystem(new PaymentProcessorWallet()));

            // Reached only if every registration above succeeded; an exception in any of them ends
            // the constructor before this message is shown.
            PluginContext.Operations.AddNotificationMessage(
                                                            string.Format(
                                                                          UIResources.PluginStarted,
                                                                          UIResources
                                                                              .LoyaltyServiceName,
                                                                          CoreData.Version),
                                                            CoreData.InstanceFullName);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // LIFO order: the wallet payment system is released first and the order tracker last.
            while (_subscriptions.Any())
            {
                var op = _subscriptions.Pop();

                try
                {
                    // Only RemotingException is swallowed; any other exception leaves Dispose with
                    // the remaining items still on the stack.
                    op.Dispose();
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                    // Если удаленный сервер не доступен, то игнорируем данную ошибку.
                }
            }
        }
    }
}
