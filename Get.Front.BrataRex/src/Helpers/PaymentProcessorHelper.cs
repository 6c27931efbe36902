/*
 * Handles the plugin's bonus payment type on an order: adding and resizing its payment item,
 * deleting it, writing off bonuses on payment and refunding them on cancellation. Payment sums are
 * kept at least one unit below the order total. Payment edits that hit an EntityModifiedException
 * are retried after a pause, up to a limit. Pay checks the item against the guest record from the
 * order helper and a fresh balance from the loyalty service, then hands off to the loyalty helper
 * to send the order. CancelPayment refunds a closed record and then resets or removes it. Failed
 * checks and refunds surface as PaymentActionFailedException.
 */
using System;
using System.Linq;
using System.Threading;
using Get.Front.BrataRex.Core;
using Get.Front.BrataRex.Data.Dto.Core;
using Get.Front.BrataRex.Data.Dto.HttpRequest;
using Get.Front.BrataRex.Data.Interfaces.Helpers;
using Get.Front.BrataRex.Data.Interfaces.Services;
using Get.Front.BrataRex.Extensions;
using Get.Front.BrataRex.Localization;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;

namespace Get.Front.BrataRex.Helpers
{
    internal class PaymentProcessorHelper : IPaymentProcessorHelper
    {
        /// <summary>
        /// Retry counter shared by ChangePaymentSum and DeletePayment. Each method resets it to
        /// zero on success or when it gives up.
        /// </summary>
        private int _retryAttempts;
        private readonly ILoggerService _log;
        private readonly ISettingsHelper _settingsHelper;
        private readonly IOrderHelper _orderHelper;
        private readonly ILoyaltyService _loyaltyService;
        private readonly ILoyaltyHelper _loyaltyHelper;
        private readonly ICustomDataService _customDataService;
        private readonly IDialogHelper _dialogHelper;

        public PaymentProcessorHelper(ILoggerService loggerService, ISettingsHelper settingsHelper, IOrderHelper orderHelper, ILoyaltyService loyaltyService, ILoyaltyHelper loyaltyHelper, ICustomDataService customDataService, IDialogHelper dialogHelper)
        {
            _log = loggerService;
            _settingsHelper = settingsHelper;
            _orderHelper = orderHelper;
            _loyaltyService = loyaltyService;
            _loyaltyHelper = loyaltyHelper;
            _customDataService = customDataService;
            _dialogHelper = dialogHelper;
        }

        /// <summary>
        /// Replaces any bonus payment item on the order with one for paymentSum, capped below the
        /// order total. Returns false when credentials or the payment type are missing, or when the
        /// existing item is already processed.
        /// </summary>
        public bool AddPayment((IOrder order, IOperationService operationService, IViewManager viewManager) tuple, decimal paymentSum)
        {
            if (!_settingsHelper.TryGetCredentials(out var credentials))
            {
                return false;
            }

            if (PaymentProcessor.PaymentType is null)
            {
                return false;
            }

            var payment = tuple.order.Payments.FirstOrDefault(payment => payment.Type.Id.Equals(PaymentProcessor.PaymentType.Id));
            if (payment is not null)
            {
                // A processed item is not deleted here. The cashier is told to remove it and add
                // it again by hand.
                if (payment.Status == PaymentStatus.Processed)
                {
                    tuple.viewManager.ShowErrorPopup($"Тип оплаты находится в статусе {payment.Status.ToString().ToUpper()}. Удалите тип оплаты вручную и добавьте его заново.");
                    return false;
                }
                tuple.operationService.DeletePaymentItem(payment, tuple.order, credentials);
                // The order is read again after each edit so the next operation works on its
                // current state.
                tuple.order = PluginContext.Operations.GetOrderById(tuple.order.Id);
            }
            // The item never covers the whole order. With ResultSum 500, a paymentSum of 500 or
            // 600 becomes 499, while a paymentSum of 300 stays 300.
            var sum = tuple.order.ResultSum <= paymentSum ? tuple.order.ResultSum - 1 : paymentSum;
            payment = tuple.operationService.AddPaymentItem(sum, null, PaymentProcessor.PaymentType, tuple.order, credentials, null);
            tuple.order = PluginContext.Operations.GetOrderById(tuple.order.Id);
            var minSum = new decimal(0);
            tuple.operationService.ChangePaymentItemSum(sum, minSum, sum, payment, tuple.order, credentials);
            return payment is not null;
        }

        /// <summary>
        /// Refunds the bonuses written off for a closed order, then either reopens the guest record
        /// or removes it. Returns silently when the id is null or empty, when the order has no
        /// record, or when its record is not closed.
        /// </summary>
        public void CancelPayment(Guid? orderId, bool removeGuest)
        {
            try
            {
                if (orderId is null || orderId.Value == Guid.Empty)
                {
                    return;
                }

                if (!_customDataService.TryGet(orderId.Value, out var customData) || customData is null || !customData.OrderClosed)
                {
                    return;
                }

                var orderById = PluginContext.Operations.GetOrderById(orderId.Value);
                var hostTerminal = PluginContext.Operations.GetHostTerminal();
                // Only the terminal that last changed the order sends the refund. Another terminal
                // calling this for the same order sends nothing.
                if (hostTerminal.Id != orderById.LastChangedTerminalId)
                {
                    return;
                }

                var setLoaylityRequest = new SetLoaylityRequest
                {
                    OrderId = customData.OrderId,
                    SellId = CoreData.TerminalGroupId,
                    SellAddr = CoreData.TerminalGroupName,
                    Mobile = customData.Mobile,
                    Bonuses = customData.WriteOffBonuses.ToString()
                };

                var setLoaylityResult = _loyaltyService.SetLoaylity(setLoaylityRequest, true);
                if (!setLoaylityResult)
                {
                    _log.Error("Return payment result is null.");
                    // A refused refund throws and leaves the record closed and unchanged.
                    throw new PaymentActionFailedException(UIResources.RefundErrorContactTechnicalSupport);
                }

                if (!removeGuest)
                {
                    // The guest stays attached: the record is reopened with nothing written off
                    // and no receipt link, and the stored balance is kept.
                    customData = new CustomData
                    {
                        OrderId = customData.OrderId,
                        OrderNumber = customData.OrderNumber,
                        UserId = customData.UserId,
                        BonusBalance = customData.BonusBalance,
                        Mobile = customData.Mobile,
                        ReceiptLink = null,
                        OrderSended = false,
                        OrderClosed = false,
                        WriteOffBonuses = 0
                    };
                    _customDataService.AddOrUpdate(customData);

                    _log.Info($"Success refund by order '{orderId}'.");
                    PluginContext.Operations.AddNotificationMessage(UIResources.RefundSuccess, CoreData.InstanceFullName);
                }
                else
                {
                    _customDataService.Remove(orderId.Value);

                    _log.Info($"Success refund by order. Guest removed from order '{orderId}'.");
                    PluginContext.Operations.AddNotificationMessage(UIResources.RefundSuccess + " " + UIResources.RemoveGuestSuccess, CoreData.InstanceFullName);
                }
            }
            catch (AggregateException ex)
            {
                // Only AggregateException is wrapped into PaymentActionFailedException. Any other
                // exception, including the one thrown above, propagates as it is.
                _log.Error(ex, "");
                throw new PaymentActionFailedException(UIResources.RefundErrorContactTechnicalSupport);
            }
        }

        /// <summary>
        /// Sets the item's sum on a freshly read order. When sum reaches the order total, both sum
        /// and maxSum are capped one below it: ResultSum 800 with sum 800 gives 799 for both.
        /// </summary>
        public void ChangePaymentSum(decimal sum, decimal maxSum, IOrder order, IPaymentItem paymentItem, IOperationService operationService, ICredentials credentials, IViewManager viewManager = null)
        {
            try
            {
                order = operationService.GetOrderById(order.Id);
                if (order.ResultSum <= sum)
                {
                    sum = order.ResultSum - 1;
                    maxSum = order.ResultSum - 1;
                }
                operationService.ChangePaymentItemSum(sum, new decimal(0), maxSum, paymentItem, order, credentials);
                _retryAttempts = 0;
            }
            catch (EntityModifiedException ex)
            {
                // Failures at counts 0 to 4 retry, so the call runs at most six times. Then the
                // error message is shown and the method returns without throwing.
                if (_retryAttempts >= 5)
                {
                    _log.Error(ex, "");
                    _log.Error(string.Format("Failed add payment to order #{0}({1}) after 5 attempts.", order.Number, order.Id));
                    PluginContext.Operations.AddErrorMessage(UIResources.PaymentAddErrorTryAgain, CoreData.InstanceFullName);
                    _retryAttempts = 0;
                    return;
                }
                _retryAttempts++;
                _log.Error(ex.Message);
                // Sleep blocks the calling thread for two seconds. The order is then read again
                // and the call retries recursively with the same arguments.
                Thread.Sleep(2000);
                order = operationService.GetOrderById(order.Id);
                ChangePaymentSum(sum, maxSum, order, paymentItem, operationService, credentials, viewManager);
            }
        }

        /// <summary>
        /// Deletes the item on a freshly read order, following the same retry rules as
        /// ChangePaymentSum. When it gives up, the error is shown through the dialog helper.
        /// </summary>
        public void DeletePayment(IOrder order, IPaymentItem paymentItem, IOperationService operationService, ICredentials credentials, IViewManager viewManager = null)
        {
            try
            {
                order = operationService.GetOrderById(order.Id);
                operationService.DeletePaymentItem(paymentItem, order, credentials);
                _retryAttempts = 0;
            }
            catch (EntityModifiedException ex)
            {
                if (_retryAttempts >= 5)
                {
                    _log.Error(ex, "");
                    _log.Error(string.Format("Failed add payment to order #{0}({1}) after 5 attempts.", order.Number, order.Id));
                    _dialogHelper.ShowErrorMessage(UIResources.NeedDeletePaymentNotAllConditionsAreMet, viewManager);
                    _retryAttempts = 0;
                    return;
                }
                _retryAttempts++;
                _log.Error(ex.Message);
                Thread.Sleep(2000);
                order = operationService.GetOrderById(order.Id);
                DeletePayment(order, paymentItem, operationService, credentials, viewManager);
            }
        }

        /// <summary>
        /// Checks a bonus payment and writes it off, throwing PaymentActionFailedException at the
        /// first failed check.
        /// </summary>
        public void Pay(IOrder order, IPaymentItem paymentItem, IViewManager viewManager = null)
        {
            if (PaymentProcessor.PaymentType is null)
            {
                throw new PaymentActionFailedException(UIResources.PaymentTypeNotSetup);
            }
            // Finding the guest may itself refund and reopen a closed group record. If that refund
            // fails, a plain Exception propagates out of Pay.
            if (!_orderHelper.TryGetTngClientFromOrder(order, out var customData))
            {
                throw new PaymentActionFailedException(string.Format(UIResources.PaymentTypeCannotBeProcessedWithoutGuest, paymentItem.Type.Name));
            }
            if (paymentItem.IsPrepay)
            {
                throw new PaymentActionFailedException(string.Format(UIResources.PaymentTypeCannotBeProcessedAsPrepay, paymentItem.Type.Name));
            }
            // Bonuses are written off only in whole units: 150 passes, while 150.5 fails because
            // it differs from its rounded value.
            if (Math.Round(paymentItem.Sum, 0) != paymentItem.Sum)
            {
                throw new PaymentActionFailedException(UIResources.BonusesAmountForWritteOffMustBeInteger);
            }
            // Once the order was sent with a write-off, the item must match that amount exactly. A
            // stored 200 rejects an item of 150.
            if (customData.OrderClosed && customData.WriteOffBonuses != (int)paymentItem.Sum)
            {
                throw new PaymentActionFailedException(UIResources.OrderAlreadySentEarlierBonusAmountDoesNotMatch);
            }
            var loyalty = _loyaltyService.GetLoyalty(new GetLoyaltyRequest {
                Mobile = customData.Mobile,
            })
            ?? throw new PaymentActionFailedException(UIResources.CheckBalanceFailedOnPaymentScreen);

            // The fresh balance is set on the record passed to TrySendOrder and is not saved to
            // the store here.
            customData.BonusBalance = loyalty.BonusBalance;
            if (customData.BonusBalance == 0)
            {
                throw new PaymentActionFailedException(UIResources.MaxBonusSumZero);
            }
            // A balance of 100 with an item of 150 is rejected, while 150 against 150 passes.
            if (customData.BonusBalance < paymentItem.Sum)
            {
                throw new PaymentActionFailedException(string.Format(UIResources.MaxBonusSumLessThanSpecified, customData.BonusBalance, paymentItem.Sum));
            }
            if (_loyaltyHelper.TrySendOrder(order, customData, paymentItem))
            {
                _log.Info($"Payment with bonuses for order #{customData.OrderNumber}({customData.OrderId}) was successful.");
                PluginContext.Operations.AddNotificationMessage(string.Format(UIResources.WriteOffBonusesForOrderSuccess, customData.OrderNumber), CoreData.InstanceFullName);
            }
            else
            {
                // A failed send does not throw. Pay returns normally and only an error dialog is
                // shown.
                _dialogHelper.ShowErrorMessage(string.Format(UIResources.PayErrorOrderWillBeResentToServiceAfterRestart, CoreData.LoyaltyServiceName), viewManager);
            }
        }
    }
}
