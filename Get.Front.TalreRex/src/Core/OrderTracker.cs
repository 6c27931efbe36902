/*
 * Drives a loyalty service from the lifecycle of POS orders, using plugin notifications. When an
 * order is created, it waits for the order edit screen and offers to attach a guest. When an order
 * closes, it accrues bonuses, and when an order is deleted, it writes them off. When an order is
 * split across cash registers, it refunds stored requests and copies member data to the new
 * orders, and before the payment screen opens it refreshes the guest's bonus balance. Per-order
 * loyalty state lives in a custom data store keyed by order id: AccrueBonuses writes it, and the
 * write-off and split handlers read and rewrite it. Every subscription made in the constructor
 * sits in one CompositeDisposable that Dispose releases.
 */
#nullable enable

namespace Get.Front.TalreRex.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Common;
    using Resto.Front.Api.Data.Orders;
    using System.Reactive.Disposables;
    using Resto.Front.Api.Data.Brd;
    using Resto.Front.Api.Data.Organization;
    using Resto.Front.Api.Data.Screens;
    using Resto.Front.Api.Data.Security;
    using Resto.Front.Api.OperationContexts;
    using Resto.Front.Api.UI;
    using Get.Front.TalreRex.Data.Dto.Core;
    using Get.Front.TalreRex.Data.Dto.HttpRequests;
    using Get.Front.TalreRex.Data.Dto.HttpResponses;
    using Get.Front.TalreRex.Data.Interfaces.Helpers;
    using Get.Front.TalreRex.Data.Interfaces.Services;
    using Get.Front.TalreRex.Extensions;
    using Get.Front.BrataRex.Localization;
    using Get.Front.TalreRex.Services;

    /// <summary>
    /// Handles events from construction until Dispose; each instance adds its own set of
    /// notification subscriptions.
    /// </summary>
    internal class OrderTracker : IDisposable
    {
        /// <summary>
        /// Holds every subscription created in the constructor, so one Dispose call unsubscribes
        /// all handlers together.
        /// </summary>
        private readonly CompositeDisposable _subscriptions;

        /// <summary>
        /// Per-order loyalty records keyed by order id: member number, accrued bonuses and any
        /// stored payment or top-up request.
        /// </summary>
        private readonly ICustomDataService _customDataService;

        private readonly ILoyaltyService _loyaltyService;

        private readonly IOrderHelper _orderHelper;

        private readonly ISettingsHelper _settingsHelper;

        private readonly IDialogHelper _dialogHelper;

        private readonly IClientHelper _clientHelper;

        private readonly ILoggerService _log;

        /// <summary>
        /// Written by ScreenChanged and polled by ShowAddCustomerDialog; it stays false until a
        /// screen change reports an order edit screen.
        /// </summary>
        private bool _isOrderEditScreen;



        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="OrderTracker"/>.
        /// </summary>
        internal OrderTracker()
        {
            // Each dependency is resolved once here and kept for the tracker's lifetime.
            _customDataService = ServiceFactory.GetService<ICustomDataService>();
            _loyaltyService = ServiceFactory.GetService<ILoyaltyService>();
            _orderHelper = ServiceFactory.GetService<IOrderHelper>();
            _settingsHelper = ServiceFactory.GetService<ISettingsHelper>();
            _dialogHelper = ServiceFactory.GetService<IDialogHelper>();
            _clientHelper = ServiceFactory.GetService<IClientHelper>();
            _log = ServiceFactory.GetService<ILoggerService>();
            _isOrderEditScreen = false;

            // Subscriptions are collected in a local and assigned to the field only after all of
            // them are added.
            var disposable = new CompositeDisposable();

            disposable.Add(PluginContext.Notifications.ScreenChanged
                .Subscribe(this.ScreenChanged));

            // Only creation events open the add-guest flow; later edits to the same order do not.
            disposable.Add(PluginContext.Notifications
                .OrderChanged
                .Where(entity => entity.EventType == EntityEventType.Created)
                .Subscribe(this.ShowAddCustomerDialog));

            // OrderChanged can report an already closed order more than once; AccrueBonuses skips
            // orders whose record already holds accrued bonuses, so repeats do not accrue twice.
            disposable.Add(PluginContext.Notifications
                .OrderChanged
                .Where(eventArgs => eventArgs.Entity.Status == OrderStatus.Closed)
                .Subscribe(this.AccrueBonuses));

            // After a write-off, repeated deletion events find the record either removed or with
            // AccruedBonuses reset to zero, so they do nothing.
            disposable.Add(PluginContext.Notifications
                .OrderChanged
                .Where(eventArgs => eventArgs.Entity.Status == OrderStatus.Deleted)
                .Subscribe(this.WriteOffAccruedBonuses));

            // The tuple carries the source order, the ids of the new orders and a user; only the
            // first two are read.
            disposable.Add(PluginContext.Notifications
                .OrderSplittedByCashRegisters
                .Subscribe(this.SplitByCashRegisters));

            // Runs before the payment screen opens and can abort by throwing, as
            // BeforeNavigatingToPaymentScreen does.
            disposable.Add(PluginContext.Notifications
                .NavigatingToPaymentScreen
                .Subscribe(this.BeforeNavigatingToPaymentScreen));

            this._subscriptions = disposable;
        }

        private void ScreenChanged(IScreen screen)
        {
            // Any other screen type resets the flag, so the add-guest wait only proceeds while the
            // order edit screen is showing.
            _isOrderEditScreen = screen is IOrderEditScreen;
        }

        private void ShowAddCustomerDialog(EntityChangedEventArgs<IOrder> args)
        {
            try
            {
                // Polls the screen flag at most five times, 2 seconds apart. With attempts at 0 to
                // 4 it sleeps; at the sixth check it throws. That is a 10-second wait at most, and
                // the calling thread is blocked for all of it.
                var attempts = 0;
                while (!_isOrderEditScreen)
                {
                    if (attempts == 5)
                    {
                        throw new Exception("Order screen was not opened. Guest was not added to the order.");
                    }

                    attempts = attempts + 1;
                    Thread.Sleep(2000);
                }

                // The edit runs on whatever order is current; AddGuest compares ids, so the dialog
                // only appears if the current order is the one just created.
                PluginContext.Operations.TryEditCurrentOrder(t => this.AddGuest(t, args.Entity.Id));
            }
            catch (OperationCanceledException exception)
            {
                // A cancelled edit on an order that is already gone or deleted is expected and
                // ends silently. Any other cancellation is reported.
                var dbOrder = PluginContext.Operations.TryGetOrderById(args.Entity.Id);
                if (dbOrder == null || dbOrder.Status == OrderStatus.Deleted)
                {
                    return;
                }

                _log.Error(exception, string.Empty);

                PluginContext.Operations.AddErrorMessage(
                    string.Format(UIResources.ErrorShowDialogGuestWasNotAddedToOrderNum, args.Entity.Number),
                    UIResources.LoyaltyServiceName);
            }
            catch (Exception exception)
            {
                // Covers the screen timeout thrown above and any failure inside AddGuest.
                this._log.Error(exception, string.Empty);
                PluginContext.Operations.AddErrorMessage(
                    string.Format(UIResources.ErrorShowDialogGuestWasNotAddedToOrderNum, args.Entity.Number),
                    UIResources.LoyaltyServiceName);
            }
        }

        private void AddGuest((IOrder, IOperationService, IViewManager) tuple, Guid orderId)
        {
            // The order currently being edited may not be the newly created one; in that case
            // nothing is done.
            if (!tuple.Item1.Id.Equals(orderId))
            {
                return;
            }

            // Each step returns false to stop the chain, so a later step runs only when all
            // earlier ones succeeded.
            if (!_dialogHelper.NeedAddGuest(tuple))
            {
                return;
            }

            // Existing clients are removed before the search. If the search or a later step then
            // stops, the order stays without them.
            if (!_orderHelper.RemoveClientsFromOrder(tuple))
            {
                return;
            }

            if (!_dialogHelper.TrySearchClient(tuple, out var guestData))
            {
                return;
            }

            // Builds a client from the server's search response before it is attached to the
            // order.
            if (!_clientHelper.TryCreateClient(guestData.guestResponse, out var client))
            {
                return;
            }

            // Passes the same order, operation service and view manager again, now together with
            // the created client and the search result.
            if (!_orderHelper.TryAddGuest((tuple.Item1, tuple.Item2, tuple.Item3, client), guestData))
            {
                return;
            }

            // The balance is shown only after the guest was attached successfully.
            _dialogHelper.ShowBalance(tuple);
        }

        /// <summary>
        /// Takes back bonuses that AccrueBonuses awarded to an order that is now deleted. Orders
        /// with a zero result sum or no stored data are skipped.
        /// </summary>
        private void WriteOffAccruedBonuses(EntityChangedEventArgs<IOrder> args)
        {
            var order = args.Entity;

            if (order == null || order.ResultSum == 0m)
            {
                return;
            }

            if (!_customDataService.TryGet(order.Id, out var customData))
            {
                return;
            }

            try
            {
                if (!_settingsHelper.TryGetCredentials(out var credentials))
                {
                    return;
                }

                // Nothing was accrued, so there is nothing to take back. The credentials are only
                // checked for presence, not read.
                if (customData.AccruedBonuses <= 0)
                {
                    return;
                }

                // ReferenceNo uses the same format as the accrual in AccrueBonuses, so both
                // transactions carry the same reference for an order. The boolean passed to
                // ConsumerLoyalty is false here and true in AccrueBonuses.
                var consumerLoyaltyRequest = new ConsumerLoyaltyRequest
                {
                    MembershipNo = customData.MembershipNo,
                    ReferenceNo = $"SYRVE.{CoreData.TerminalGroupName}.{order.Number}",
                    Remarks = $"Writeoff accrured bonuses after refund order #{order.Number}",
                    RewardValue = customData.AccruedBonuses
                };

                if (!_loyaltyService.ConsumerLoyalty(consumerLoyaltyRequest, false))
                {
                    _log.Error($"Failed to deduct awarded order #{order.Number}({order.Id}) bonuses (amount for writeOff: {customData.AccruedBonuses} {CoreData.CurrencyName}). Process manually or contact technical support.");

                    PluginContext.Operations.AddErrorMessage(
                        string.Format(UIResources.WriteOffAccruredBonusesErrorForOrder, order.Number),
                        CoreData.InstanceFullName);

                    return;
                }

                // If the record still holds a payment or top-up request, it is kept with
                // AccruedBonuses reset to zero. Otherwise the whole record is deleted, and the
                // notification also includes the guest-removal text.
                if (customData.ConsumerLoyaltyRequest != null || customData.ConsumeTopupRequest != null)
                {
                    customData.AccruedBonuses = 0m;
                    _customDataService.AddOrUpdate(customData);
                    PluginContext.Operations.AddNotificationMessage(
                        string.Format(UIResources.WriteOffAccruredBonusesSuccessForOrder, order.Number),
                        CoreData.InstanceFullName);
                }
                else
                {
                    _customDataService.Remove(customData.OrderId);

                    PluginContext.Operations.AddNotificationMessage(
                        string.Format($"{UIResources.WriteOffAccruredBonusesSuccessForOrder} {UIResources.RemoveGuestSuccess}", order.Number),
                        CoreData.InstanceFullName);
                }
            }
            catch (Exception exception)
            {
                _log.Error(exception, string.Empty);

                // customData is in scope and set here because TryGet succeeded before the try
                // block was entered.
                _log.Error($"Failed to deduct awarded order #{order.Number}({order.Id}) bonuses (amount for writeOff: {customData.AccruedBonuses} {CoreData.CurrencyName}). Process manually or contact technical support.");

                PluginContext.Operations.AddErrorMessage(
                    string.Format(UIResources.WriteOffAccruredBonusesErrorForOrder, order.Number),
                    CoreData.InstanceFullName);
            }
        }

        private void AccrueBonuses(EntityChangedEventArgs<IOrder> args)
        {
            try
            {
                var order = args.Entity;
                // Orders with a zero result sum earn nothing and are skipped.
                if (order == null || order.ResultSum == 0m)
                {
                    return;
                }

                // No record means no loyalty guest on the order. A positive AccruedBonuses means
                // this order was already rewarded.
                if (!_customDataService.TryGet(order.Id, out var customData)
                    || customData.AccruedBonuses > 0m)
                {
                    return;
                }

                // Amounts paid with the loyalty or wallet payment types earn no bonuses. Example:
                // ResultSum 1000 with a 300 loyalty payment and a 200 wallet payment gives
                // RewardValue 500.
                var paidLoyaltySum = order.Payments
                    .Where(payment => payment.Type.Id.Equals(PaymentProcessorLoyalty.PaymentType.Id)
                        || payment.Type.Id.Equals(PaymentProcessorWallet.PaymentType.Id))
                    .Sum(payment => payment.Sum);

                var consumerLoyaltyRequest = new ConsumerLoyaltyRequest
                {
                    MembershipNo = customData.MembershipNo,
                    ReferenceNo = $"SYRVE.{CoreData.TerminalGroupName}.{order.Number}",
                    Remarks = $"Accrure bonuses after closed order #{order.Number}",
                    RewardValue = order.ResultSum - paidLoyaltySum
                };

                if (!_loyaltyService.ConsumerLoyalty(consumerLoyaltyRequest, true))
                {
                    PluginContext.Operations.AddErrorMessage(
                        string.Format(UIResources.BonusAccruredFailedForOrder, order.Number),
                        CoreData.InstanceFullName);

                    return;
                }

                // The stored value is the amount that WriteOffAccruedBonuses sends back if the
                // order is deleted later.
                customData.AccruedBonuses = consumerLoyaltyRequest.RewardValue;
                _customDataService.AddOrUpdate(customData);

                PluginContext.Operations.AddNotificationMessage(
                    string.Format(UIResources.BonusAccruredSuccessForOrder, order.Number),
                    CoreData.InstanceFullName);
            }
            catch (Exception exception)
            {
                // Uses args.Entity because the local order variable is declared inside the try
                // block.
                _log.Error($"Failed accrure bonuses after closed order #{args.Entity.Number} ({args.Entity.Id}):\n{exception}");

                PluginContext.Operations.AddErrorMessage(
                    string.Format(UIResources.BonusAccruredFailedForOrder, args.Entity.Number),
                    CoreData.InstanceFullName);
            }
        }

        private void BeforeNavigatingToPaymentScreen((IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext) tuple)
        {
            try
            {
                // Only orders that already carry a loyalty client are processed.
                if (!_orderHelper.TryGetLoyaltyClientFromOrder(tuple.Item1, out _))
                {
                    return;
                }

                // Refreshes the guest's bonus balance for the order; if this fails, the remaining
                // checks are skipped.
                if (!_orderHelper.UpdateBonusBalance((tuple.Item1, tuple.Item3, tuple.Item4), out _))
                {
                    return;
                }

                if (!_settingsHelper.TryGetCredentials(out var credentials))
                {
                    return;
                }

                // A result sum of 1 or less only triggers an informational popup; navigation still
                // continues.
                if (tuple.Item1.ResultSum <= 1)
                {
                    tuple.Item4.ShowOkPopup(
                        UIResources.LoyaltyServiceName,
                        UIResources.OrderSumBelowMinPaymentWillNotBeAdded);
                }
            }
            catch (Exception exception)
            {
                _log.Error(exception, string.Empty);
                tuple.Item4.ShowErrorPopup(exception.Message);
                // Any failure is logged, shown in an error popup, and rethrown as
                // OperationCanceledException with the same message.
                throw new OperationCanceledException(exception.Message);
            }
        }
        
        /// <summary>
        /// Moves loyalty data from the source order to every order produced by a split across cash
        /// registers. First it refunds any loyalty payment or wallet top-up still recorded on the
        /// source. Then it copies member data and accrued bonuses to each new order, and last it
        /// removes the source record unless a refund failed.
        /// </summary>
        private void SplitByCashRegisters((IOrder, Guid[], IUser) tuple)
        {
            try
            {
                if (tuple.Item1 == null)
                {
                    return;
                }

                if (!_customDataService.TryGet(tuple.Item1.Id, out var customData))
                {
                    return;
                }

                // If every new order already has a record, the split was handled before and
                // nothing is done. An empty id array also satisfies All and ends here.
                if (tuple.Item2.All(id => _customDataService.TryGet(id, out _)))
                {
                    return;
                }

                // Refunds the stored loyalty payment with rewritten remarks. On success, the
                // record is replaced by a copy without the request and saved, so the same payment
                // is not refunded again. On failure, the request stays stored.
                if (customData.ConsumerLoyaltyRequest != null)
                {
                    customData.ConsumerLoyaltyRequest.Remarks = $"Refund by order #{tuple.Item1.Number}";

                    if (_loyaltyService.ConsumerLoyalty(customData.ConsumerLoyaltyRequest, true))
                    {
                        customData = new CustomData
                        {
                            OrderId = customData.OrderId,
                            OrderNumber = customData.OrderNumber,
                            Customer = customData.Customer,
                            MembershipNo = customData.MembershipNo,
                            ConsumeTopupRequest = customData.ConsumeTopupRequest,
                            AccruedBonuses = customData.AccruedBonuses,
                            ConsumerLoyaltyRequest = null
                        };

                        _customDataService.AddOrUpdate(customData);
                    }
                    else
                    {
                        PluginContext.Operations.AddErrorMessage(
                            string.Format(UIResources.RefundErrorContactTechnicalSupport, tuple.Item1.Number),
                            CoreData.InstanceFullName);

                        PluginContext.Log.Error($"Failed send refund by order {tuple.Item1.Number}({tuple.Item1.Id}).");
                    }
                }

                // Reads customData after the step above, so this may be the copy without the
                // loyalty request. The same success-or-keep rule applies to the top-up request.
                if (customData.ConsumeTopupRequest != null)
                {
                    // For top-ups the refund text goes into ReferenceNo, whereas the loyalty
                    // refund above rewrites Remarks.
                    customData.ConsumeTopupRequest.ReferenceNo = $"Refund by order #{tuple.Item1.Number}";

                    if (_loyaltyService.ConsumerTopup(customData.ConsumeTopupRequest, true))
                    {
                        customData = new CustomData()
                        {
                            OrderId = customData.OrderId,
                            OrderNumber = customData.OrderNumber,
                            Customer = customData.Customer,
                            MembershipNo = customData.MembershipNo,
                            ConsumerLoyaltyRequest = customData.ConsumerLoyaltyRequest,
                            AccruedBonuses = customData.AccruedBonuses,
                            ConsumeTopupRequest = null
                        };

                        _customDataService.AddOrUpdate(customData);
                    }
                    else
                    {
                        PluginContext.Operations.AddErrorMessage(
                            string.Format(UIResources.RefundErrorContactTechnicalSupport, tuple.Item1.Number),
                            CoreData.InstanceFullName);

                        PluginContext.Log.Error($"Failed send refund by order {tuple.Item1.Number}({tuple.Item1.Id}).");
                    }
                }

                // Each new order receives the source's member data and the same AccruedBonuses
                // value, with no stored requests. Example: two new orders from a source with 50
                // accrued bonuses both record 50.
                foreach (var splitOrderId in tuple.Item2)
                {
                    var splitCustomData = new CustomData
                    {
                        OrderId = splitOrderId,
                        OrderNumber = customData.OrderNumber,
                        MembershipNo = customData.MembershipNo,
                        Customer = customData.Customer,
                        AccruedBonuses = customData.AccruedBonuses,
                        ConsumerLoyaltyRequest = null,
                        ConsumeTopupRequest = null
                    };

                    this._customDataService.AddOrUpdate(splitCustomData);
                }

                // The source record is kept when a refund failed, so the unrefunded request stays
                // stored for a later refund.
                if (customData.ConsumerLoyaltyRequest == null && customData.ConsumeTopupRequest == null)
                {
                    this._customDataService.Remove(tuple.Item1.Id);
                }
            }
            catch (Exception exception)
            {
                // Reports that the guest could not be carried over to the split orders; records
                // already written before the failure remain.
                PluginContext.Operations.AddErrorMessage(
                    string.Format(UIResources.AddGuestFailedAfterSplitedOrderByCashRegisters, tuple.Item1.Number),
                    CoreData.InstanceFullName);

                PluginContext.Log.Error(exception, string.Empty);
            }
        }

        /// <summary>
        /// Освобождает все ресурсы.
        /// </summary>
        public void Dispose()
        {
            // The null-conditional call allows Dispose to run even if the constructor failed
            // before the field was set.
            this._subscriptions?.Dispose();
        }
    }
}
