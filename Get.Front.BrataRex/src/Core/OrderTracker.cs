/*
 * Subscribes to three plugin notification streams when constructed and keeps per-order loyalty
 * data in step with them. It offers a bonus payment before the payment screen opens, reports a
 * closed order to the loyalty service once, and copies tracked data to the orders produced when an
 * order is split across cash registers. All three handlers share the custom data store, which is
 * keyed by order id: they read the record for one order and may write records for other orders.
 * The handlers run only while the subscriptions in the composite are alive, and disposing the
 * tracker ends them all together.
 */
namespace Get.Front.BrataRex.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using Get.Front.BrataRex.Data.Dto.Core;
    using Get.Front.BrataRex.Data.Dto.HttpRequest;
    using Get.Front.BrataRex.Data.Interfaces.Helpers;
    using Get.Front.BrataRex.Data.Interfaces.Services;
    using Get.Front.BrataRex.Extensions;
    using Get.Front.BrataRex.Localization;
    using Get.Front.BrataRex.Services;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Common;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Organization;
    using Resto.Front.Api.Data.Security;
    using Resto.Front.Api.OperationContexts;
    using Resto.Front.Api.UI;

    internal class OrderTracker : IDisposable
    {
        /// <summary>
        /// Holds all three notification subscriptions so that Dispose can end them in one call.
        /// </summary>
        private readonly CompositeDisposable _subscriptions;
        private readonly ICustomDataService _customDataService;
        private readonly ILoyaltyService _loyaltyService;
        private readonly ILoyaltyHelper _loyaltyHelper;
        private readonly IOrderHelper _orderHelper;
        private readonly ISettingsHelper _settingsHelper;
        private readonly IPaymentProcessorHelper _paymentProcessorHelper;
        private readonly ILoggerService _log;

        public OrderTracker()
        {
            // Services are resolved once here, and the handlers use these same instances for the
            // tracker's whole lifetime.
            _customDataService = ServiceFactory.GetService<ICustomDataService>();
            _loyaltyService = ServiceFactory.GetService<ILoyaltyService>();
            _loyaltyHelper = ServiceFactory.GetService<ILoyaltyHelper>();
            _orderHelper = ServiceFactory.GetService<IOrderHelper>();
            _settingsHelper = ServiceFactory.GetService<ISettingsHelper>();
            _paymentProcessorHelper = ServiceFactory.GetService<IPaymentProcessorHelper>();
            _log = ServiceFactory.GetService<ILoggerService>();

            // Only OrderChanged events whose order status is Closed reach SendClosedOrder; every
            // other change is filtered out before the handler runs.
            _subscriptions = new CompositeDisposable
            {
                PluginContext.Notifications.OrderChanged
                    .Where(eventArgs => eventArgs.Entity.Status == OrderStatus.Closed)
                    .Subscribe(SendClosedOrder),
                PluginContext.Notifications.OrderSplittedByCashRegisters
                    .Subscribe(SplitByCashRegisters),
                PluginContext.Notifications.NavigatingToPaymentScreen
                    .Subscribe(BeforeNavigatingToPaymentScreen),
            };
        }

        /// <summary>
        /// Each failed check ends the method quietly, so a payment is added only when all of these
        /// hold: the order has a tracked client, the bonus balance refreshes, credentials exist,
        /// both the balance and the order sum pass their limits, and the cashier confirms. For
        /// example, a refreshed balance of 0 shows a popup and stops, and a balance of 150 on an
        /// order summing to 1 stops at the sum check.
        /// </summary>
        private void BeforeNavigatingToPaymentScreen((IOrder order, IPointOfSale sender, IOperationService operationService, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context) tuple)
        {
            try
            {
                if (!_orderHelper.TryGetTngClientFromOrder(tuple.order, out var customData))
                    return;

                // The later steps use updatedCustomData, the refreshed record, and not the
                // customData from the earlier lookup.
                if (!_orderHelper.UpdateBonusBalance((tuple.order, tuple.operationService, tuple.viewManager), out var updatedCustomData))
                    return;

                // The credentials are not used further in this method; the call only acts as a
                // gate.
                if (!_settingsHelper.TryGetCredentials(out var credentials))
                    return;

                if (updatedCustomData.BonusBalance <= 0)
                {
                    tuple.viewManager.ShowOkPopup(CoreData.LoyaltyServiceName, UIResources.MaxBonusSumZeroPaymentWillNotBeAdded);
                    return;
                }

                // A result sum of exactly 1 is still rejected, so only sums above 1 go on.
                if (tuple.order.ResultSum <= 1)
                {
                    tuple.viewManager.ShowOkPopup(CoreData.LoyaltyServiceName, UIResources.OrderSumBelowMinPaymentWillNotBeAdded);
                    return;
                }

                // The prompt shows the order sum and the bonus balance, and answering No ends the
                // method without adding a payment.
                if (!tuple.viewManager.ShowOkCancelPopup(CoreData.LoyaltyServiceName, string.Format(UIResources.WantAddBonusPaymentToOrder, tuple.order.ResultSum, updatedCustomData.BonusBalance), UIResources.Yes, UIResources.No))
                    return;

                // The whole refreshed balance is passed as the payment amount.
                if (_paymentProcessorHelper.AddPayment((tuple.order, tuple.operationService, tuple.viewManager), updatedCustomData.BonusBalance))
                {
                    tuple.viewManager.ShowOkPopup(CoreData.LoyaltyServiceName, string.Format(UIResources.PaymentAddedAfterUpdateBalance, updatedCustomData.BonusBalance));
                    return;
                }

                tuple.viewManager.ShowErrorPopup(UIResources.PaymentAddedFailedAfterUpdateBalance);
            }
            catch (Exception e)
            {
                _log.Error(e);
                tuple.viewManager.ShowErrorPopup(e.Message);
                // After logging and showing the error, an OperationCanceledException carrying the
                // same message is thrown in place of the original exception.
                throw new OperationCanceledException(e.Message);
            }
        }

        /// <summary>
        /// Reports a closed order to the loyalty service at most once per record. The OrderClosed
        /// flag is saved whether the send succeeds or fails, so a later Closed event for the same
        /// order returns early.
        /// </summary>
        private void SendClosedOrder(EntityChangedEventArgs<IOrder> args)
        {
            try
            {
                var order = args.Entity;

                // Only the terminal that last changed the order goes on, so other terminals that
                // receive the same notification do nothing.
                if (order.LastChangedTerminalId != PluginContext.Operations.GetHostTerminal().Id)
                    return;

                if (order == null || !_customDataService.TryGet(order.Id, out var customData) || customData == null || customData.OrderClosed)
                    return;

                // IsReturn is false because this path handles only closures; the operation time
                // comes from CloseTime.Value.
                var orderMag = new OrderMag
                {
                    Id = order.Id,
                    DtOperation = order.CloseTime.Value,
                    IsReturn = false,
                    Items = _loyaltyHelper.GetMagOrderItems(order),
                    Mobile = customData.Mobile,
                    UserId = customData.UserId,
                    SellId = CoreData.TerminalGroupId,
                    SellAddr = CoreData.TerminalGroupName,
                    ReceiptLink = customData.ReceiptLink
                };
                var request = new AddLastOrderMagRequest
                {
                    Orders = new List<OrderMag> { orderMag }
                };
                // The send result is kept in OrderSended together with the OrderMag that was sent,
                // and the record is saved before the outcome is reported, so the sent payload is
                // stored even when the send fails.
                var result = _loyaltyService.AddLastOrderMag(request);
                customData.OrderClosed = true;
                customData.OrderSended = result;
                customData.OrderMag = orderMag;
                _customDataService.AddOrUpdate(customData);

                if (!result)
                {
                    PluginContext.Log.Error($"Failed to send information for order #{order.Number}({order.Id}) in the {CoreData.LoyaltyServiceName} service. Bonuses will not be awarded. The next attempt will be made after rebooting iikoFront. You can also submit unshipped orders manually.");
                    PluginContext.Operations.AddErrorMessage(string.Format(UIResources.OrderNotSended, order.Number, CoreData.LoyaltyServiceName), CoreData.InstanceFullName);
                    return;
                }

                PluginContext.Log.Info($"Order #{order.Number}({order.Id}) has been successfully sent to the TNG service.");
                PluginContext.Operations.AddNotificationMessage(string.Format(UIResources.OrderSended, order.Number, CoreData.LoyaltyServiceName), CoreData.InstanceFullName);
            }
            catch (Exception e)
            {
                // Errors are only logged here and are not thrown on.
                PluginContext.Log.Error(e);
            }
        }

        /// <summary>
        /// Copies loyalty data from a split order to the orders created for other cash registers.
        /// It returns without changes when the source order is untracked or when every other order
        /// already has a record. If the source order was already closed, its write-offs are first
        /// sent through SetLoaylity. Each other order then gets a fresh record, and the source
        /// record is removed.
        /// </summary>
        internal void SplitByCashRegisters((IOrder order, Guid[] ordersOfOtherCashRegisters, IUser user) tuple)
        {
            try
            {
                if (tuple.order == null)
                    return;

                if (!_customDataService.TryGet(tuple.order.Id, out var customData))
                    return;

                // All returns true on an empty array, so a split with no other orders returns
                // here.
                var allOrdersTracked = tuple.ordersOfOtherCashRegisters.All(id => _customDataService.TryGet(id, out _));

                if (allOrdersTracked)
                    return;

                if (customData.OrderClosed)
                {
                    var setLoaylityRequest = new SetLoaylityRequest
                    {
                        OrderId = customData.OrderId,
                        Bonuses = customData.WriteOffBonuses.ToString(),
                        Mobile = customData.Mobile,
                        SellId = CoreData.TerminalGroupId,
                        SellAddr = CoreData.TerminalGroupName
                    };
                    var isSuccess = _loyaltyService.SetLoaylity(setLoaylityRequest, true);

                    if (isSuccess)
                    {
                        // After a successful send the record is replaced rather than edited: bonus
                        // balance and write-offs drop to 0 and the closed and sent flags clear, so
                        // the other orders built below inherit a balance of 0. On failure the
                        // original record stays, including its balance.
                        customData = new CustomData
                        {
                            OrderId = customData.OrderId,
                            OrderNumber = customData.OrderNumber,
                            OrderClosed = false,
                            OrderSended = false,
                            UserId = customData.UserId,
                            BonusBalance = 0,
                            WriteOffBonuses = 0,
                            Mobile = customData.Mobile,
                            ReceiptLink = customData.ReceiptLink
                        };
                        _customDataService.AddOrUpdate(customData);
                    }
                    else
                    {
                        PluginContext.Operations.AddErrorMessage(string.Format(UIResources.RefundErrorContactTechnicalSupport, tuple.order.Number), CoreData.InstanceFullName);
                        PluginContext.Log.Error($"Failed send refund by order {tuple.order.Number}({tuple.order.Id}).");
                    }
                }

                foreach (var orderId in tuple.ordersOfOtherCashRegisters)
                {
                    // Each new record starts unclosed and unsent and copies the number, user,
                    // mobile, receipt link and bonus balance, with write-offs set to 0.
                    var customDataOfOther = new CustomData
                    {
                        OrderId = orderId,
                        OrderNumber = customData.OrderNumber,
                        OrderClosed = false,
                        OrderSended = false,
                        UserId = customData.UserId,
                        BonusBalance = customData.BonusBalance,
                        Mobile = customData.Mobile,
                        WriteOffBonuses = 0,
                        ReceiptLink = customData.ReceiptLink
                    };
                    _customDataService.AddOrUpdate(customDataOfOther);
                }

                // The source record is removed only after every other order has its own record; an
                // exception thrown earlier jumps to the catch block and leaves the source record
                // in place.
                _customDataService.Remove(tuple.order.Id);
            }
            catch (Exception e)
            {
                // The error message names the number of the source order, not the numbers of the
                // orders it was split into.
                PluginContext.Operations.AddErrorMessage(string.Format(UIResources.AddGuestFailedAfterSplitedOrderByCashRegisters, tuple.order.Number), CoreData.InstanceFullName);
                PluginContext.Log.Error(e);
            }
        }

        public void Dispose()
        {
            // Disposing the composite ends every subscription, so none of the three handlers runs
            // afterwards.
            _subscriptions?.Dispose();
        }
    }
}
