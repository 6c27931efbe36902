/*
 * Implements the host's payment processor for paying an order from a guest's wallet top-up balance
 * held by a loyalty service. When a cashier adds the payment, OnPaymentAdded checks the terminal,
 * the credentials, the single configured payment type and the guest attached to the order. It then
 * fetches the guest's balance, asks for an amount capped by that balance and the unpaid remainder,
 * and resizes or deletes the payment item through IPaymentProcessorHelper. Pay and PaySilently
 * hand the charge to the helper. The deleting, return and emergency-cancel paths cancel it through
 * the same helper only when the order's stored custom data holds a ConsumeTopupRequest. The static
 * PaymentType lookup reads the key through a static reference set in the constructor, so an
 * instance must exist before it is used.
 */
using Get.Front.TalreRex.Data.Dto;
using Get.Front.TalreRex.Data.Dto.Core;
using Get.Front.TalreRex.Data.Dto.HttpRequests;
using Get.Front.TalreRex.Data.Dto.HttpResponses;
using Get.Front.TalreRex.Data.Dto.Enums;
using Get.Front.TalreRex.Data.Interfaces.Helpers;
using Get.Front.TalreRex.Data.Interfaces.Services;
using Get.Front.TalreRex.Exceptions;
using Get.Front.BrataRex.Localization;
using Get.Front.TalreRex.Services;
using Get.Front.TalreRex.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using ICredentials = Resto.Front.Api.Data.Security.ICredentials;

namespace Get.Front.TalreRex.Core
{
    /// <summary>
    /// Расширение встроенных методов iiko PaymentProcessor.
    /// Обработчик Оплаты.
    /// </summary>
    internal class PaymentProcessorWallet : IPaymentProcessor
    {
        /// <summary>
        /// Services are resolved once from ServiceFactory in the constructor and shared by every
        /// callback on this instance.
        /// </summary>
        private readonly ILoggerService _log;
        private readonly ISettingsHelper _settingsHelper;
        private readonly ICustomDataService _customDataService;
        private readonly ILoyaltyService _loyaltyService;
        private readonly IPaymentProcessorHelper _paymentProcessorHelper;
        private readonly IOrderHelper _orderHelper;

        /// <summary>
        /// Конструктор решающий проблему со вкладкой Внесение оплаты.
        /// </summary>
        public PaymentProcessorWallet()
        {
            // The static PaymentType getter reads PaymentSystemKey through this reference, so it
            // fails with a null reference until some instance has been built; the last constructed
            // instance is the one used.
            _paymentProcessor = this;
            _log = ServiceFactory.GetService<ILoggerService>();
            _settingsHelper = ServiceFactory.GetService<ISettingsHelper>();
            _customDataService = ServiceFactory.GetService<ICustomDataService>();
            _loyaltyService = ServiceFactory.GetService<ILoyaltyService>();
            _paymentProcessorHelper = ServiceFactory.GetService<IPaymentProcessorHelper>();
            _orderHelper = ServiceFactory.GetService<IOrderHelper>();
        }

        /// <summary>
        /// PaymentType passes this key to GetActivePaymentTypes, so changing it changes which
        /// configured payment types are found for this processor.
        /// </summary>
        public string PaymentSystemKey => "LanlaRa Wallet API";
        public string PaymentSystemName => "LanlaRa Wallet API";
        private static PaymentProcessorWallet _paymentProcessor { get; set; }

        /// <summary>
        /// Тип оплаты бонусами.
        /// </summary>
        public static IPaymentType PaymentType
        {
            get
            {
                // A static getter cannot use the instance fields, so the services are resolved
                // again on every read.
                var log = ServiceFactory.GetService<ILoggerService>();
                var settingsHelper = ServiceFactory.GetService<ISettingsHelper>();

                IPaymentType paymentType = null;

                // Only enabled types count; a null result becomes an empty list and falls into the
                // not-found branch.
                var foundPaymentTypes = PluginContext.Operations.GetActivePaymentTypes(_paymentProcessor.PaymentSystemKey)?.Where(p => p.IsEnabled).ToList() ?? new();
                // Exactly one enabled type must exist; zero or several both show a UI error, log
                // it and return null, and callers treat null as a configuration error.
                if (foundPaymentTypes.Count == 0)
                {
                    PluginContext.Operations.AddErrorMessage(UIResources.PaymentTypeNotFound, CoreData.InstanceFullName);
                    log.Error("Payment type missing. Create a payment type and try it out.");
                    return null;
                }
                else if (foundPaymentTypes.Count > 1)
                {
                    PluginContext.Operations.AddErrorMessage(UIResources.PaymentTypesTooMany, CoreData.InstanceFullName);
                    log.Error("More than one payment type found. Remove unnecessary payment types and try again.");
                    return null;
                }
                else
                {
                    paymentType = foundPaymentTypes.First();

                    // The single type is rejected if it is hidden or not combinable, or if its
                    // discount handling disagrees with the WalletFiscalizeAsDiscount setting. For
                    // example, with the setting true, a type with neither FiscalizeAsDiscount nor
                    // ProcessAsDiscount set gives false != true and is rejected.
                    if (paymentType.IsHidden || !paymentType.IsCombinable || (paymentType.FiscalizeAsDiscount || paymentType.ProcessAsDiscount) != settingsHelper.WalletFiscalizeAsDiscount)
                    {
                        PluginContext.Operations.AddErrorMessage(UIResources.PaymentTypeIncorrectlSettings, CoreData.InstanceFullName);
                        log.Error("Payment type is configured incorrectly. Set up the correct payment type and try again.");
                        return null;
                    }
                }

                return paymentType;
            }
        }

        /// <summary>
        /// Проверка возможности проведения оплаты в <see cref="PaymentProcessorWallet"/>
        /// Метод вызывается в диалоге оплаты, когда пользователь меняет тип внесенной оплаты.
        /// </summary>
        /// <param name="sum">Сумма оплаты.</param>
        /// <param name="orderId">Идентификатор заказа.</param>
        /// <param name="paymentTypeId">Идентификатор типа оплаты.</param>
        /// <param name="context">Контекст внесения типа оплаты.</param>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            // The wallet type is reported as always payable here; the checks run later in
            // OnPaymentAdded.
            return true;
        }

        /// <summary>
        /// При внесении новой бонусной оплаты.
        /// </summary>
        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                // Only the terminal that last changed the order runs the dialog and service calls,
                // so other terminals seeing the same event do nothing.
                if (PluginContext.Operations.GetHostTerminal().Id != order.LastChangedTerminalId)
                    return;

                // Without credentials the exception goes to the PaymentActionFailedException
                // handler below, which deletes the item with default credentials and rethrows.
                if (!_settingsHelper.TryGetCredentials(out ICredentials credentials))
                    throw new PaymentActionFailedException(UIResources.IncorrectPin);

                // Each read of PaymentType repeats the lookup and may add UI error messages again.
                if (PaymentType is null)
                {
                    viewManager.ShowErrorPopup(UIResources.PaymentTypeIncorrectlSettings, null);
                    _paymentProcessorHelper.DeletePayment(order, paymentItem, operationService, credentials);
                    return;
                }

                if (!_orderHelper.TryGetLoyaltyClientFromOrder(order, out CustomData customData) || customData is null)
                {
                    viewManager.ShowErrorPopup(UIResources.GuestNotFoundInOrderPaymentWillBeRemoved, null);
                    _paymentProcessorHelper.DeletePayment(order, paymentItem, operationService, credentials);
                    return;
                }

                // A stored consume request means a wallet amount was already taken for this order,
                // so the item is set back to that amount, used as both sum and cap, and no new
                // input is asked for.
                if (customData.ConsumeTopupRequest != null)
                {
                    viewManager.ShowErrorPopup(UIResources.OrderClosedEarlierAddPrevPaymentSum, null);
                    _paymentProcessorHelper.ChangePaymentSum(customData.ConsumeTopupRequest.TopupAmount, customData.ConsumeTopupRequest.TopupAmount, order, paymentItem, operationService, credentials, null);
                    return;
                }

                var getCustomerByMemberShipNumberRequest = new GetCustomerByMemberShipNumberRequest
                {
                    MembershipNo = customData.MembershipNo
                };

                // A null or differently typed response throws, and the handler below removes the
                // payment.
                if (_loyaltyService.GetCustomerByMemberShipNumber(getCustomerByMemberShipNumberRequest) is not GetCustomerByMemberShipNumberResponse customerResponse)
                {
                    throw new PaymentActionFailedException(UIResources.CheckBalanceFailedOnPaymentScreen);
                }
                else
                {
                    // The fresh customer data replaces what was cached, so the balance checks
                    // below use the current balance.
                    customData.Customer = customerResponse;
                }

                // A zero or negative balance leaves nothing to pay with, so the item is removed.
                if (customData.Customer.TopupBalance <= 0)
                {
                    viewManager.ShowErrorPopup(UIResources.MaxBonusSumZeroPaymentWillBeRemoved);
                    _paymentProcessorHelper.DeletePayment(order, paymentItem, operationService, credentials);
                    return;
                }

                var resultSum = order.ResultSum;
                // Only payments of other types are summed, so the wallet item being edited does
                // not reduce the remainder it is measured against. PaymentType is evaluated once
                // per payment inside the lambda.
                var paymentsSum = order.Payments.Where(payment => !payment.Type.Id.Equals(PaymentType.Id)).Select(payment => payment.Sum)?.Sum();
                // The subtraction binds before ??, so the fallback to 0 applies only if the lifted
                // difference is null.
                var unpaidSum = resultSum - paymentsSum ?? 0;
                // The cap is the smaller of the balance and the unpaid remainder. For example,
                // with ResultSum 1000, other payments 300 and balance 850.456, unpaidSum is 700
                // and maxSum is 700. With balance 500.456, maxSum is the rounded balance 500.46.
                // Only the balance branch is rounded.
                var maxSum = customData.Customer.TopupBalance > unpaidSum ? unpaidSum : Math.Round(customData.Customer.TopupBalance, 2);
                var inputDialogResult = viewManager.ShowExtendedInputDialog(UIResources.LoyaltyServiceName, string.Format(UIResources.EnterQuantityWithMaxCurrencySum, maxSum, CoreData.CurrencyName),
                                                                    new ExtendedInputDialogSettings { NumericInputMode = NumericInputMode.Decimal, TabTitleNumericString = UIResources.EnterQuantity }, null, null);
                // A cancelled dialog, or another result type, or an entered zero removes the
                // payment instead of leaving an empty item.
                if (inputDialogResult is not DecimalInputDialogResult decimalResult || decimalResult.Decimal == 0)
                {
                    _paymentProcessorHelper.DeletePayment(order, paymentItem, operationService, credentials);
                    return;
                }

                // Math.Round with two digits uses the default midpoint-to-even rule, so 123.456
                // gives 123.46 and 123.445 gives 123.44.
                var sumInputUser = Math.Round(decimalResult.Decimal, 2);
                // Only input above the balance is replaced by the cap. Input between the unpaid
                // remainder and the balance passes through unchanged; maxSum is handed to
                // ChangePaymentSum next to it.
                var sumPayment = sumInputUser > customData.Customer.TopupBalance ? maxSum : sumInputUser;

                // Worked trace: with balance 500 and unpaid 300, maxSum is 300. Input 400 stays
                // 400 because it is not above the balance, while input 600 becomes 300.
                _paymentProcessorHelper.ChangePaymentSum(sumPayment, maxSum, order, paymentItem, operationService, credentials);
            }
            catch (Exception ex) when (ex is HttpRequestException or WebException or HttpAuthorizationException)
            {
                if (!_settingsHelper.TryGetCredentials(out ICredentials credentials))
                    credentials = operationService.GetDefaultCredentials();

                viewManager.ShowErrorPopup(UIResources.CheckEthernetConnection);
                _paymentProcessorHelper.DeletePayment(order, paymentItem, operationService, credentials);
            }
            catch (PaymentActionFailedException)
            {
                if (!_settingsHelper.TryGetCredentials(out ICredentials credentials))
                    credentials = operationService.GetDefaultCredentials();

                _paymentProcessorHelper.DeletePayment(order, paymentItem, operationService, credentials);
                throw;
            }
            catch (Exception)
            {
                if (!_settingsHelper.TryGetCredentials(out ICredentials credentials))
                    credentials = operationService.GetDefaultCredentials();

                viewManager.ShowErrorPopup(UIResources.ErrorReadingOrReceivingData);
                _paymentProcessorHelper.DeletePayment(order, paymentItem, operationService, credentials);
            }
        }

        /// <summary>
        /// Событие на удаление оплаты в заказе (случается в момент нажатия кнопки Назад в оплате).
        /// </summary>
        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                // Nothing was taken from the wallet unless a consume request was stored for the
                // order, so deleting such an item needs no service call.
                if (!_customDataService.TryGet(order.Id, out CustomData customData) || customData is null || customData.ConsumeTopupRequest is null)
                    return;

                // The last argument is false here, while the return and emergency paths compute it
                // from ConsumerLoyaltyRequest and AccruedBonuses.
                _paymentProcessorHelper.CancelPayment(order.Id, customData, TypePayment.Wallet, false);
            }
            catch (PaymentActionFailedException)
            {
                // This handler comes first so the helper's own localized failures pass through
                // unchanged instead of being wrapped by the general handler.
                throw;
            }
            catch (Exception ex) when (ex is HttpRequestException or WebException or HttpAuthorizationException)
            {
                _log.Error($"Error return pay for order {order.Number} ({order.Id}).");
                _log.Error(ex);
                // Network and authorization failures are logged and reported as an authorization
                // error in the loyalty service.
                throw new PaymentActionFailedException(string.Format(UIResources.ErrorAuthorizationInService, UIResources.LoyaltyServiceName));
            }
            catch (Exception ex)
            {
                _log.Error($"Error return pay for order {order.Number} ({order.Id}).");
                _log.Error(ex);
                throw new PaymentActionFailedException(UIResources.RefundErrorContactTechnicalSupport);
            }
        }

        /// <summary>
        /// После внесения платежа <b>успешно</b>.
        /// Метод вызывается только один раз.
        /// </summary>
        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                // The view manager is passed so the helper can interact with the cashier;
                // PaySilently calls the same helper without one.
                _paymentProcessorHelper.Pay(order, paymentItem, TypePayment.Wallet, viewManager);
            }
            catch (PaymentActionFailedException exception)
            {
                // The exception is rebuilt from its message only, so the original stack trace is
                // not carried to the host.
                throw new PaymentActionFailedException(exception.Message);
            }
            catch (Exception ex) when (ex is HttpRequestException or WebException or HttpAuthorizationException)
            {
                _log.Error($"Error sending pay for order {order.Number} ({order.Id}).");
                _log.Error(ex);
                // Network and authorization failures become the localized authorization error;
                // everything else becomes the generic pay error.
                throw new PaymentActionFailedException(string.Format(UIResources.ErrorAuthorizationInService, UIResources.LoyaltyServiceName));
            }
            catch (Exception ex)
            {
                _log.Error($"Error sending pay for order {order.Number} ({order.Id}).");
                _log.Error(ex);
                throw new PaymentActionFailedException(UIResources.PayError);
            }
        }

        /// <summary>
        /// Внесение оплаты при переносе заказа и при перевыборе состава заказа.
        /// </summary>
        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            try
            {
                // The same charge as Pay, with no view manager because this path runs without
                // cashier interaction.
                _paymentProcessorHelper.Pay(order, paymentItem, TypePayment.Wallet);
            }
            catch (PaymentActionFailedException exception)
            {
                // As in Pay, only the message of the helper's exception is kept.
                throw new PaymentActionFailedException(exception.Message);
            }
            catch (Exception ex) when (ex is HttpRequestException or WebException or HttpAuthorizationException)
            {
                _log.Error($"Error sending pay for order {order.Number} ({order.Id}).");
                _log.Error(ex);
                throw new PaymentActionFailedException(string.Format(UIResources.ErrorAuthorizationInService, UIResources.LoyaltyServiceName));
            }
            catch (Exception ex)
            {
                _log.Error($"Error sending pay for order {order.Number} ({order.Id}).");
                _log.Error(ex);
                throw new PaymentActionFailedException(UIResources.PayError);
            }
        }

        /// <summary>
        /// Возвращение оплаты.
        /// </summary>
        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                // Without an order id, or with an empty one, there is no stored custom data to
                // look up.
                if (!orderId.HasValue || orderId.Value == Guid.Empty)
                    return;

                // Only orders with a recorded consume request have wallet funds to give back;
                // others return without a service call.
                if (!_customDataService.TryGet(orderId.Value, out CustomData customData) || customData is null || customData.ConsumeTopupRequest is null)
                    return;

                // The flag is true only when the order has no ConsumerLoyaltyRequest and
                // AccruedBonuses is zero or less. For example, with no request and 0 accrued it is
                // true; with 15 accrued it is false.
                _paymentProcessorHelper.CancelPayment(orderId.Value, customData, TypePayment.Wallet, customData.ConsumerLoyaltyRequest is null && customData.AccruedBonuses <= 0);
            }
            catch (PaymentActionFailedException)
            {
                // The helper's own failures keep their message; other failures are logged and
                // wrapped below.
                throw;
            }
            catch (Exception ex) when (ex is HttpRequestException or WebException or HttpAuthorizationException)
            {
                _log.Error($"Error return pay for order {orderId}).");
                _log.Error(ex);
                throw new PaymentActionFailedException(string.Format(UIResources.ErrorAuthorizationInService, UIResources.LoyaltyServiceName));
            }
            catch (Exception ex)
            {
                _log.Error($"Error return pay for order {orderId}).");
                _log.Error(ex);
                throw new PaymentActionFailedException(UIResources.RefundErrorContactTechnicalSupport);
            }
        }

        /// <summary>
        /// Возвращение оплаты silently.
        /// </summary>
        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            try
            {
                // The body repeats ReturnPayment, without a view manager, so changes to one return
                // path should be mirrored in the others.
                if (!orderId.HasValue || orderId.Value == Guid.Empty)
                    return;

                if (!_customDataService.TryGet(orderId.Value, out CustomData customData) || customData is null || customData.ConsumeTopupRequest is null)
                    return;

                // The flag is computed from ConsumerLoyaltyRequest and AccruedBonuses exactly as
                // in ReturnPayment.
                _paymentProcessorHelper.CancelPayment(orderId.Value, customData, TypePayment.Wallet, customData.ConsumerLoyaltyRequest is null && customData.AccruedBonuses <= 0);
            }
            catch (PaymentActionFailedException)
            {
                throw;
            }
            catch (Exception ex) when (ex is HttpRequestException or WebException or HttpAuthorizationException)
            {
                _log.Error($"Error return pay for order {orderId}).");
                _log.Error(ex);
                throw new PaymentActionFailedException(string.Format(UIResources.ErrorAuthorizationInService, UIResources.LoyaltyServiceName));
            }
            catch (Exception ex)
            {
                _log.Error($"Error return pay for order {orderId}).");
                _log.Error(ex);
                throw new PaymentActionFailedException(UIResources.RefundErrorContactTechnicalSupport);
            }
        }

        /// <summary>
        /// Возврат платежа в случае неуспешного закрытия заказа
        /// </summary>
        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                // Emergency cancellation runs the same guard, lookup and cancel call as
                // ReturnPayment.
                if (!orderId.HasValue || orderId.Value == Guid.Empty)
                    return;

                if (!_customDataService.TryGet(orderId.Value, out CustomData customData) || customData is null || customData.ConsumeTopupRequest is null)
                    return;

                // The same cancel call and flag as ReturnPayment give back the stored wallet
                // amount.
                _paymentProcessorHelper.CancelPayment(orderId.Value, customData, TypePayment.Wallet, customData.ConsumerLoyaltyRequest is null && customData.AccruedBonuses <= 0);
            }
            catch (PaymentActionFailedException)
            {
                throw;
            }
            catch (Exception ex) when (ex is HttpRequestException or WebException or HttpAuthorizationException)
            {
                _log.Error($"Error return pay for order {orderId}).");
                _log.Error(ex);
                throw new PaymentActionFailedException(string.Format(UIResources.ErrorAuthorizationInService, UIResources.LoyaltyServiceName));
            }
            catch (Exception ex)
            {
                _log.Error($"Error return pay for order {orderId}).");
                _log.Error(ex);
                throw new PaymentActionFailedException(UIResources.RefundErrorContactTechnicalSupport);
            }
        }

        /// <summary>
        /// Возврат платежа в случае неуспешного закрытия заказа silently
        /// </summary>
        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            try
            {
                // The silent emergency path repeats EmergencyCancelPayment without a view manager.
                if (!orderId.HasValue || orderId.Value == Guid.Empty)
                    return;

                if (!_customDataService.TryGet(orderId.Value, out CustomData customData) || customData is null || customData.ConsumeTopupRequest is null)
                    return;

                // The same cancel call and flag as the other return paths.
                _paymentProcessorHelper.CancelPayment(orderId.Value, customData, TypePayment.Wallet, customData.ConsumerLoyaltyRequest is null && customData.AccruedBonuses <= 0);
            }
            catch (PaymentActionFailedException)
            {
                throw;
            }
            catch (Exception ex) when (ex is HttpRequestException or WebException or HttpAuthorizationException)
            {
                _log.Error($"Error return pay for order {orderId}).");
                _log.Error(ex);
                throw new PaymentActionFailedException(string.Format(UIResources.ErrorAuthorizationInService, UIResources.LoyaltyServiceName));
            }
            catch (Exception ex)
            {
                _log.Error($"Error return pay for order {orderId}).");
                _log.Error(ex);
                throw new PaymentActionFailedException(UIResources.RefundErrorContactTechnicalSupport);
            }
        }

        /// <summary>
        /// No extra data is gathered for this payment type; the amount is chosen in OnPaymentAdded.
        /// </summary>
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Returning false leaves preliminary payment editing unhandled by this processor.
            return false;
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
            // A refund without an order has no custom data to cancel against, so it is always
            // refused with a localized error.
            throw new PaymentActionFailedException(UIResources.RefundErrorContactTechnicalSupport);
        }
    }
}
