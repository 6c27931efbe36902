/*
 * Applies loyalty-bonus and wallet payments to front orders. AddPayment puts a payment item of the
 * chosen kind on the order. Pay checks the item against the guest's live balance and charges the
 * loyalty service. CancelPayment refunds through ILoyaltyServiceHelper and can drop the guest's
 * stored data. ChangePaymentSum and DeletePayment retry edits that fail with
 * EntityModifiedException and share one retry counter. The guest's CustomData, taken from the
 * order and saved through ICustomDataService, keeps the request last sent for each kind, and later
 * Pay calls check the amount against it.
 */
using System;
using System.Linq;
using Get.Front.TalreRex.Core;
using Get.Front.TalreRex.Data.Dto.Core;
using Get.Front.TalreRex.Data.Dto.Enums;
using Get.Front.TalreRex.Data.Dto.HttpRequests;
using Get.Front.TalreRex.Data.Interfaces.Helpers;
using Get.Front.TalreRex.Data.Interfaces.Services;
using Get.Front.TalreRex.Extensions;
using Get.Front.BrataRex.Localization;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;

namespace Get.Front.TalreRex.Helpers
{
    internal class PaymentProcessorHelper : IPaymentProcessorHelper
    {
        private readonly ILoggerService _log;
        private readonly ISettingsHelper _settingsHelper;
        private readonly IOrderHelper _orderHelper;
        private readonly ILoyaltyService _loyaltyService;
        private readonly ICustomDataService _customDataService;
        private readonly IDialogHelper _dialogHelper;
        private readonly ILoyaltyServiceHelper _loyaltyServiceHelper;
        /// <summary>
        /// Counts consecutive EntityModifiedException retries in ChangePaymentSum and
        /// DeletePayment. Each method sets it back to zero on success or when it gives up, so a
        /// finished call leaves no count behind.
        /// </summary>
        private int _retryAttempts;

        public PaymentProcessorHelper(ILoggerService log, ISettingsHelper settingsHelper, IOrderHelper orderHelper,
            ILoyaltyService loyaltyService, ICustomDataService customDataService, IDialogHelper dialogHelper,
            ILoyaltyServiceHelper loyaltyServiceHelper)
        {
            _log = log;
            _settingsHelper = settingsHelper;
            _orderHelper = orderHelper;
            _loyaltyService = loyaltyService;
            _customDataService = customDataService;
            _dialogHelper = dialogHelper;
            _loyaltyServiceHelper = loyaltyServiceHelper;
        }

        /// <summary>
        /// The tuple's operation service is used for every edit. Returns
        /// false when credentials or the payment type are missing, or when an existing payment is
        /// already processed.
        /// </summary>
        public bool AddPayment((IOrder order, IOperationService operationService, IViewManager viewManager) tuple,
            TypePayment typePayment, decimal paymentSum)
        {
            // No payment is touched unless the configured PIN authenticates. The credentials
            // obtained here are passed to every delete, add and sum change below.
            if (!_settingsHelper.TryGetCredentials(out var credentials))
            {
                return false;
            }

            // Any TypePayment other than Loyalty selects the wallet payment type. A null type
            // means that kind is not set up, so the method stops with false.
            var paymentType = typePayment == TypePayment.Loyalty
                ? PaymentProcessorLoyalty.PaymentType
                : PaymentProcessorWallet.PaymentType;

            if (paymentType == null)
            {
                return false;
            }

            // Only the first payment whose type id matches the chosen payment type is examined.
            var payment = tuple.order.Payments.FirstOrDefault(payment => payment.Type.Id.Equals(paymentType.Id));

            if (payment != null)
            {
                // A processed payment is not replaced. The user sees an error naming its status in
                // upper case, for example PROCESSED, and the order is left unchanged.
                if (payment.Status == PaymentStatus.Processed)
                {
                    tuple.viewManager.ShowErrorPopup(
                        string.Format(UIResources.PaymentTypeIncorrectStatusForDelete, payment.Status.ToString().ToUpper()),
                        null);

                    return false;
                }

                // An unprocessed payment of this type is deleted and the order reloaded, so the
                // new item is added against the order as it is after the delete.
                tuple.operationService.DeletePaymentItem(payment, tuple.order, credentials);
                // The tuple is a value copy, so reassigning its order only changes what this
                // method's later calls receive, not the caller's variable.
                tuple.order = PluginContext.Operations.GetOrderById(tuple.order.Id);
            }

            // The item is added with paymentSum, the order is reloaded, and then the sum is set
            // with a minimum of 0 and a maximum of paymentSum. For 150 the item ends at 150 with a
            // maximum of 150.
            payment = tuple.operationService.AddPaymentItem(paymentSum, null, paymentType, tuple.order, credentials);
            tuple.order = PluginContext.Operations.GetOrderById(tuple.order.Id);
            tuple.operationService.ChangePaymentItemSum(paymentSum, 0, paymentSum, payment, tuple.order, credentials);

            return payment != null;
        }

        public void CancelPayment(Guid? orderId, CustomData customData, TypePayment typePayment, bool removeGuest)
        {
            try
            {
                // A null orderId makes .Value throw InvalidOperationException. That is not an
                // AggregateException, so the catch below does not handle it.
                var order = PluginContext.Operations.GetOrderById(orderId.Value);

                // Only the terminal that last changed the order performs the refund. Any other
                // terminal returns without refunding, logging or notifying.
                if (PluginContext.Operations.GetHostTerminal().Id != order.LastChangedTerminalId)
                {
                    return;
                }

                var message = string.Empty;
                var logMessage = string.Empty;

                // Each branch refunds, removes the stored guest data for the order when
                // removeGuest is true, then logs and shows a notification that mentions the guest
                // removal in that case. A type that is neither Loyalty nor Wallet does nothing.
                if (typePayment == TypePayment.Loyalty)
                {
                    _loyaltyServiceHelper.RefundBonuses(order, customData, removeGuest);

                    if (removeGuest)
                    {
                        // Stored data is removed only after the refund call returns, so a refund
                        // that throws leaves it in place.
                        _customDataService.Remove(order.Id);
                    }

                    message = removeGuest
                        ? UIResources.RefundSuccess + " " + UIResources.RemoveGuestSuccess
                        : UIResources.RefundSuccess;

                    logMessage = removeGuest
                        ? $"Success refund bonuses for order #{order.Number}({order.Id}). Guest removed from order."
                        : $"Success refund bonuses for order #{order.Number}({order.Id}).";

                    _log.Info(logMessage);
                    PluginContext.Operations.AddNotificationMessage(message, CoreData.InstanceFullName);
                }

                if (typePayment == TypePayment.Wallet)
                {
                    _loyaltyServiceHelper.RefundWallet(order, customData, removeGuest);

                    if (removeGuest)
                    {
                        _customDataService.Remove(order.Id);
                    }

                    message = removeGuest
                        ? UIResources.WalletRefundSuccess + " " + UIResources.RemoveGuestSuccess
                        : UIResources.WalletRefundSuccess;

                    logMessage = removeGuest
                        ? $"Success refund to wallet for order #{order.Number}({order.Id}). Guest removed from order."
                        : $"Success refund to wallet for order #{order.Number}({order.Id}).";

                    _log.Info(logMessage);
                    PluginContext.Operations.AddNotificationMessage(message, CoreData.InstanceFullName);
                }
            }
            catch (AggregateException ex)
            {
                // Only an AggregateException is logged and turned into
                // PaymentActionFailedException, with a support message chosen by payment kind.
                // Other exception types propagate unchanged.
                _log.Error(ex);

                throw new PaymentActionFailedException(
                    typePayment == TypePayment.Loyalty
                        ? UIResources.RefundErrorContactTechnicalSupport
                        : UIResources.WalletRefundErrorContactTechnicalSupport
                    , false);
            }
        }

        /// <summary>
        /// Reloads the order before each attempt so the edit works on its latest state, then sets
        /// the sum with a minimum of 0 and the given maximum. On EntityModifiedException it waits,
        /// reloads and calls itself again. When it gives up it logs, shows a front error message
        /// and returns without throwing.
        /// </summary>
        public void ChangePaymentSum(decimal sum, decimal maxSum, IOrder order, IPaymentItem paymentItem,
            IOperationService operationService, ICredentials credentials, IViewManager viewManager = null)
        {
            try
            {
                order = operationService.GetOrderById(order.Id);
                operationService.ChangePaymentItemSum(sum, 0, maxSum, paymentItem, order, credentials);
                _retryAttempts = 0;
            }
            catch (EntityModifiedException e)
            {
                // Example: the first five conflicts raise the counter from 0 to 5, each followed
                // by a retry. The sixth conflict finds it at 5 and stops, so at most six attempts
                // are made.
                if (_retryAttempts >= 5)
                {
                    _log.Error(e);
                    _log.Error($"Failed add payment to order #{order.Number}({order.Id}) after 5 attempts.");

                    PluginContext.Operations.AddErrorMessage(UIResources.PaymentAddErrorTryAgain, CoreData.InstanceFullName);
                    _retryAttempts = 0;
                    return;
                }

                _retryAttempts++;
                _log.Error(e.Message);
                // Thread.Sleep blocks the calling thread for the full two seconds, so each retry
                // adds that delay to the caller.
                System.Threading.Thread.Sleep(2000);
                order = operationService.GetOrderById(order.Id);
                ChangePaymentSum(sum, maxSum, order, paymentItem, operationService, credentials, viewManager);
            }
        }

        /// <summary>
        /// Uses the same retry scheme as ChangePaymentSum, up to six attempts. When it gives up, it
        /// shows the error through IDialogHelper on the given viewManager, which defaults to null,
        /// instead of a front notification.
        /// </summary>
        public void DeletePayment(IOrder order, IPaymentItem paymentItem, IOperationService operationService,
            ICredentials credentials, IViewManager viewManager = null)
        {
            try
            {
                order = operationService.GetOrderById(order.Id);
                operationService.DeletePaymentItem(paymentItem, order, credentials);
                _retryAttempts = 0;
            }
            catch (EntityModifiedException e)
            {
                if (_retryAttempts >= 5)
                {
                    _log.Error(e);
                    _log.Error($"Failed add payment to order #{order.Number}({order.Id}) after 5 attempts.");
                    _dialogHelper.ShowErrorMessage(UIResources.NeedDeletePaymentNotAllConditionsAreMet, viewManager);
                    _retryAttempts = 0;
                    return;
                }

                _retryAttempts++;
                _log.Error(e.Message);
                System.Threading.Thread.Sleep(2000);
                order = operationService.GetOrderById(order.Id);
                DeletePayment(order, paymentItem, operationService, credentials, viewManager);
            }
        }

        /// <summary>
        /// Проведение оплаты с помощью баллов или пополнения
        /// </summary>
        public void Pay(IOrder order, IPaymentItem paymentItem, TypePayment typePayment, IViewManager viewManager = null)
        {
            // The guest's CustomData comes from the order. Without it, or for a prepay item, the
            // payment is refused with PaymentActionFailedException before any service call.
            if (!_orderHelper.TryGetLoyaltyClientFromOrder(order, out var customData))
            {
                throw new PaymentActionFailedException(string.Format(
                    UIResources.PaymentTypeCannotBeProcessedWithoutGuest, paymentItem.Type.Name), false);
            }

            if (paymentItem.IsPrepay)
            {
                throw new PaymentActionFailedException(string.Format(
                    UIResources.PaymentTypeCannotBeProcessedAsPrepay, paymentItem.Type.Name), false);
            }

            // Sums with more than two decimal places are refused: Math.Round(12.345m, 2) gives
            // 12.34, which differs from 12.345, while 12.34 passes unchanged.
            if (Math.Round(paymentItem.Sum, 2) != paymentItem.Sum)
            {
                throw new PaymentActionFailedException(UIResources.BonusesAmountForWritteOffMustBeInteger, false);
            }

            if (typePayment == TypePayment.Loyalty)
            {
                if (PaymentProcessorLoyalty.PaymentType == null)
                {
                    throw new PaymentActionFailedException(UIResources.PaymentTypeNotSetup, false);
                }

                // A request stored by an earlier successful Pay fixes the amount. If its
                // RewardValue differs from this item's sum the payment is refused, while an equal
                // amount lets the deduction be sent again.
                if (customData.ConsumerLoyaltyRequest != null && customData.ConsumerLoyaltyRequest.RewardValue != paymentItem.Sum)
                {
                    throw new PaymentActionFailedException(
                        UIResources.OrderAlreadySentEarlierBonusAmountDoesNotMatch, false);
                }

                var getCustomerByMemberShipNumberRequest = new GetCustomerByMemberShipNumberRequest
                {
                    MembershipNo = customData.MembershipNo
                };

                // The balance is fetched fresh on each call and stored on customData, replacing
                // any customer held before.
                var customer = _loyaltyService.GetCustomerByMemberShipNumber(getCustomerByMemberShipNumberRequest);

                if (customer == null)
                {
                    throw new PaymentActionFailedException(
                        string.Format(UIResources.CheckBalanceFailedOnPaymentScreen, "bonuses"), false);
                }

                customData.Customer = customer;

                // A zero balance and a balance below the item sum are refused with separate
                // messages. For a balance of 80 and a sum of 100, the message is formatted with 80
                // and 100.
                if (customData.Customer.LoyaltyRewardAmount == 0)
                {
                    throw new PaymentActionFailedException(UIResources.MaxBonusSumZero, false);
                }

                if (customData.Customer.LoyaltyRewardAmount < paymentItem.Sum)
                {
                    throw new PaymentActionFailedException(string.Format(
                        UIResources.MaxBonusSumLessThanSpecified, customData.Customer.LoyaltyRewardAmount,
                        paymentItem.Sum), false);
                }
                
                // The reference is built from the terminal group name and the order number, so
                // every deduction for the same order in that group carries the same reference.
                var consumerLoyaltyRequest = new ConsumerLoyaltyRequest
                {
                    MembershipNo = customData.MembershipNo,
                    ReferenceNo = $"SYRVE.{CoreData.TerminalGroupName}.{order.Number}",
                    Remarks = "Deduct Reward from Syrve Invoice",
                    RewardValue = paymentItem.Sum
                };
                
                // Only a true result saves the request into customData and persists it, and that
                // saved request is what the amount check above compares against next time. A false
                // result throws and nothing is stored.
                if (_loyaltyService.ConsumerLoyalty(consumerLoyaltyRequest, false))
                {
                    customData.ConsumerLoyaltyRequest = consumerLoyaltyRequest;

                    _customDataService.AddOrUpdate(customData);

                    _log.Info(
                        $"Payment with bonuses for order #{customData.OrderNumber}({customData.OrderId}) was successful.");
                    PluginContext.Operations.AddNotificationMessage(
                        string.Format(UIResources.WriteOffBonusesForOrderSuccess, customData.OrderNumber), CoreData.InstanceFullName);
                }
                else
                {
                    throw new PaymentActionFailedException(UIResources.BonusRedemptionError, false);
                }
            }

            // The wallet branch mirrors the loyalty one: it checks TopupBalance and sends a
            // ConsumerTopupRequest without remarks. A TypePayment that is neither kind passes the
            // shared checks above and then does nothing.
            if (typePayment == TypePayment.Wallet)
            {
                if (PaymentProcessorWallet.PaymentType == null)
                {
                    throw new PaymentActionFailedException(UIResources.PaymentTypeNotSetup, false);
                }

                if (customData.ConsumeTopupRequest != null && customData.ConsumeTopupRequest.TopupAmount != paymentItem.Sum)
                {
                    throw new PaymentActionFailedException(
                        UIResources.OrderAlreadySentWalletPaymentAmountDoesNotMatch, false);
                }

                var getCustomerByMemberShipNumberRequest = new GetCustomerByMemberShipNumberRequest
                {
                    MembershipNo = customData.MembershipNo
                };

                var customer = _loyaltyService.GetCustomerByMemberShipNumber(getCustomerByMemberShipNumberRequest);

                if (customer == null)
                {
                    throw new PaymentActionFailedException(
                        string.Format(UIResources.CheckBalanceFailedOnPaymentScreen, "wallet"), false);
                }

                customData.Customer = customer;

                if (customData.Customer.TopupBalance == 0)
                {
                    throw new PaymentActionFailedException(UIResources.MaxWalletSumZero, false);
                }

                if (customData.Customer.TopupBalance < paymentItem.Sum)
                {
                    throw new PaymentActionFailedException(string.Format(
                        UIResources.MaxWalletSumLessThanSpecified, customData.Customer.TopupBalance, paymentItem.Sum), false);
                }
                
                var consumerTopupRequest = new ConsumerTopupRequest
                {
                    MembershipNo = customData.MembershipNo,
                    ReferenceNo = $"SYRVE.{CoreData.TerminalGroupName}.{order.Number}",
                    TopupAmount = paymentItem.Sum
                };

                // On success the top-up request is stored in ConsumeTopupRequest and persisted,
                // which fixes the amount for later wallet payments on this order.
                if (_loyaltyService.ConsumerTopup(consumerTopupRequest, false))
                {
                    customData.ConsumeTopupRequest = consumerTopupRequest;

                    _customDataService.AddOrUpdate(customData);

                    _log.Info(
                        $"Payment with bonuses for order #{customData.OrderNumber}({customData.OrderId}) was successful.");
                    PluginContext.Operations.AddNotificationMessage(
                        string.Format(UIResources.WriteOffWalletSuccessForOrder, customData.OrderNumber), CoreData.InstanceFullName);
                }
                else
                {
                    throw new PaymentActionFailedException(UIResources.WalletRedemptionError, false);
                }
            }
        }
    }
}
