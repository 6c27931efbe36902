/*
 * Plugin entry point. The constructor initializes the service factory, starts the order, button
 * and session handlers, and registers a cash-group payment system and a cheque task processor. It
 * then posts a start-up notice and calls the loyalty helper's TrySendAllNotSendedOrders. Dispose
 * releases the registrations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Get.Front.BrataRex.Core;
using Get.Front.BrataRex.Data.Interfaces.Helpers;
using Get.Front.BrataRex.Extensions;
using Get.Front.BrataRex.Services;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.View;
using Get.Front.BrataRex.Localization;

namespace Get.Front.BrataRex
{
    [PluginLicenseModuleId(21016318)]
    class BrataRexPlugin : IDisposable, IFrontPlugin
    {
        /// <summary>
        /// A stack makes Dispose release registrations in reverse order: the cheque task processor
        /// goes first and the order tracker goes last.
        /// </summary>
        private readonly Stack<IDisposable> _subscriptions = new Stack<IDisposable>();

        public BrataRexPlugin()
        {
            // This runs first so the factory is ready before SendAllNotSendedOrders resolves
            // ILoyaltyHelper from it.
            ServiceFactory.Initialize();

            _subscriptions.Push(new OrderTracker());
            _subscriptions.Push(new ButtonOperations());
            _subscriptions.Push(new CafeSessionSubscriptions());
            _subscriptions.Push(PluginContext.Operations.RegisterPaymentSystem(new PaymentProcessor(), false, FiscalPaymentTypeGroup.Cash));
            _subscriptions.Push(PluginContext.Operations.RegisterChequeTaskProcessor(new ChequeTaskProcessor()));

            PluginContext.Operations.AddNotificationMessage(string.Format(UIResources.PluginStarted, CoreData.LoyaltyServiceName, CoreData.Version), CoreData.InstanceFullName, null);

            SendAllNotSendedOrders();
        }

        private void SendAllNotSendedOrders()
        {
            // A failure here is only logged, so it cannot abort plugin start-up.
            try
            {
                var loyaltyHelper = ServiceFactory.GetService<ILoyaltyHelper>();
                loyaltyHelper.TrySendAllNotSendedOrders();
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex);
            }
        }

        public void Dispose()
        {
            while (_subscriptions.Any())
            {
                var subscription = _subscriptions.Pop();
                // A RemotingException from one subscription is swallowed so the rest are still
                // disposed. Any other exception leaves the loop with the remaining entries still
                // on the stack.
                try
                {
                    subscription.Dispose();
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                }
            }
        }
    }
}
