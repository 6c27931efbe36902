/*
 * Runs the loyalty-reward payment type for the front API by implementing IPaymentProcessor, so its
 * methods are called as a payment of this system is added, paid, deleted, returned or
 * emergency-cancelled. When the payment is added, it finds the order's loyalty guest, fetches the
 * reward balance, asks the cashier for an amount and sets the payment sum; any failure there
 * deletes the payment. Paying and cancelling are handed to the payment-processor helper with
 * TypePayment.Loyalty, using per-order CustomData kept by the custom-data service. The static
 * PaymentType property checks that exactly one suitable payment type is enabled, and it reads the
 * instance stored by the constructor, so an instance must exist first.
 */
using Get.Front.TalreRex.Data.Dto.Core;
using Get.Front.TalreRex.Data.Dto.Enums;
using Get.Front.TalreRex.Data.Dto.HttpRequests;
using Get.Front.TalreRex.Data.Dto.HttpResponses;
using Get.Front.TalreRex.Data.Interfaces.Helpers;
using Get.Front.TalreRex.Data.Interfaces.Services;
using Get.Front.TalreRex.Exceptions;
using Get.Front.TalreRex.Extensions;
using Get.Front.BrataRex.Localization;
using Get.Front.TalreRex.Services;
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
	internal class PaymentProcessorLoyalty : IPaymentProcessor
    {
		/// <summary>
		/// The services are resolved once from ServiceFactory in the constructor and shared by
		/// every callback on this instance.
		/// </summary>
		private readonly ILoggerService _log;
		private readonly ISettingsHelper _settingsHelper;
		private readonly ICustomDataService _customDataService;
		private readonly ILoyaltyService _loyaltyService;
		private readonly IPaymentProcessorHelper _paymentProcessorHelper;
		private readonly IOrderHelper _orderHelper;

		/// <summary>
		/// Stores this instance in the static _paymentProcessor before anything else, because the
		/// static PaymentType getter reads PaymentSystemKey through it. If several instances are
		/// constructed, the last one is the one used.
		/// </summary>
		public PaymentProcessorLoyalty()
		{
			_paymentProcessor = this;
			_log = ServiceFactory.GetService<ILoggerService>();
			_settingsHelper = ServiceFactory.GetService<ISettingsHelper>();
			_customDataService = ServiceFactory.GetService<ICustomDataService>();
			_loyaltyService = ServiceFactory.GetService<ILoyaltyService>();
			_paymentProcessorHelper = ServiceFactory.GetService<IPaymentProcessorHelper>();
			_orderHelper = ServiceFactory.GetService<IOrderHelper>();
		}

		/// <summary>
		/// Is null until the first constructor call, so reading PaymentType before any instance
		/// exists fails on _paymentProcessor.PaymentSystemKey.
		/// </summary>
		static PaymentProcessorLoyalty _paymentProcessor { get; set; }
		/// <summary>
		/// The key and the display name return the same fixed string; the key is what PaymentType
		/// uses to look up the active payment types.
		/// </summary>
		public string PaymentSystemKey { get { return "LanlaRa Loyalty API"; } }
		public string PaymentSystemName { get { return "LanlaRa Loyalty API"; } }
		/// <summary>
		/// Is re-evaluated on every read: each access queries the active payment types again, and
		/// each failed check adds a UI error message and logs again. It returns null, not an
		/// exception, when the configuration is unusable.
		/// </summary>
		public static IPaymentType PaymentType
		{
			get
			{
				var log = ServiceFactory.GetService<ILoggerService>();
				var settings = ServiceFactory.GetService<ISettingsHelper>();
				IPaymentType? paymentType = null;

				// Only enabled types count; a null result from GetActivePaymentTypes becomes an
				// empty list on the next line, so the count checks below always have a list to
				// work with.
				var activePaymentTypes = PluginContext.Operations.GetActivePaymentTypes(_paymentProcessor.PaymentSystemKey)?.Where(p => p.IsEnabled).ToList();
				activePaymentTypes ??= [];

				if (activePaymentTypes.Count == 0)
				{
					PluginContext.Operations.AddErrorMessage(UIResources.PaymentTypeNotFound, CoreData.InstanceFullName);
					log.Error("Payment type missing. Create a payment type and try it out.");
					return null;
				}

				if (activePaymentTypes.Count > 1)
				{
					PluginContext.Operations.AddErrorMessage(UIResources.PaymentTypesTooMany, CoreData.InstanceFullName);
					log.Error("More than one payment type found. Remove unnecessary payment types and try again.");
					return null;
				}

				paymentType = activePaymentTypes.First();

				// Rejects the type if it is hidden or not combinable, or if its discount mode
				// differs from the LoyaltyFiscalizeAsDiscount setting. Either FiscalizeAsDiscount
				// or ProcessAsDiscount counts as discount mode. Example: with the setting true, a
				// type with only ProcessAsDiscount passes; with the setting false, a type with
				// FiscalizeAsDiscount true is rejected.
				if (paymentType.IsHidden 
					|| paymentType.IsCombinable == false 
					|| (paymentType.FiscalizeAsDiscount || paymentType.ProcessAsDiscount) != settings.LoyaltyFiscalizeAsDiscount)
				{
					PluginContext.Operations.AddErrorMessage(UIResources.PaymentTypeIncorrectlSettings, CoreData.InstanceFullName);
					log.Error("Payment type is configured incorrectly. Set up the correct payment type and try again.");
					return null;
				}

				return paymentType;
			}
		}

        /// <summary>
        /// Always allows silent payment, so the host may call PaySilently instead of Pay.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            return true;
        }

        /// <summary>
        /// Runs when the cashier adds this payment and sets its sum, or removes it, through the
        /// helper. Network and authorization errors, and any other error except
        /// PaymentActionFailedException, are handled here: the payment is deleted, a popup is shown
        /// and the exception is swallowed. A PaymentActionFailedException also deletes the payment
        /// but is rethrown.
        /// </summary>
        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
			try
			{
				// Only the terminal that last changed the order runs the dialog; every other
				// terminal leaves the payment untouched.
				if (PluginContext.Operations.GetHostTerminal().Id != order.LastChangedTerminalId)
				{
					return;
				}

				// Missing credentials throw into the PaymentActionFailedException handler, which
				// falls back to the operation service's default credentials to delete the payment
				// and then rethrows.
				if (_settingsHelper.TryGetCredentials(out ICredentials credentials) == false)
				{
					throw new PaymentActionFailedException(UIResources.IncorrectPin);
				}

				if (PaymentType == null)
				{
					viewManager.ShowErrorPopup(UIResources.PaymentTypeIncorrectlSettings);
					_paymentProcessorHelper.DeletePayment(order, paymentItem, operationService, credentials);
					return;
				}

				if (_orderHelper.TryGetLoyaltyClientFromOrder(order, out CustomData customData) == false || customData == null)
				{
					viewManager.ShowErrorPopup(UIResources.GuestNotFoundInOrderPaymentWillBeRemoved);
					_paymentProcessorHelper.DeletePayment(order, paymentItem, operationService, credentials);
					return;
				}

				// An existing ConsumerLoyaltyRequest means a reward was already requested for this
				// order. In that case the sum is reset to its RewardValue, passed as both the
				// amount and the limit. Example: a stored RewardValue of 40 sets the payment to 40
				// without asking the cashier.
				if (customData.ConsumerLoyaltyRequest != null)
				{
					viewManager.ShowErrorPopup(UIResources.OrderClosedEarlierAddPrevPaymentSum);
					_paymentProcessorHelper.ChangePaymentSum(customData.ConsumerLoyaltyRequest.RewardValue, customData.ConsumerLoyaltyRequest.RewardValue, order, paymentItem, operationService, credentials);
					return;
				}

				var getCustomerByMemberShipNumberRequest = new GetCustomerByMemberShipNumberRequest()
				{
					MembershipNo = customData.MembershipNo,
				};

				// A null response is turned into a PaymentActionFailedException. The payment is
				// then deleted and the error rethrown.
				var response = _loyaltyService.GetCustomerByMemberShipNumber(getCustomerByMemberShipNumberRequest);
				if (response == null)
				{
					throw new PaymentActionFailedException(UIResources.CheckBalanceFailedOnPaymentScreen);
				}

				// The fetched customer is set on the CustomData object obtained from the order
				// helper.
				customData.Customer = response;

				// A zero or negative reward balance leaves nothing to spend, so the payment is
				// removed.
				if (customData.Customer.LoyaltyRewardAmount <= 0)
				{
					viewManager.ShowErrorPopup(UIResources.MaxBonusSumZeroPaymentWillBeRemoved);
					_paymentProcessorHelper.DeletePayment(order, paymentItem, operationService, credentials);
					return;
				}

				var sum = order.ResultSum;
				// Sums the payments of every other type, which reads PaymentType again for each
				// payment. With no other payments the sum is 0.
				var otherPaymentsSum = order.Payments.Where(payment => !payment.Type.Id.Equals(PaymentType.Id))?.Sum(payment => payment.Sum);
				// Parsed as (sum - otherPaymentsSum) ?? 0. Example: ResultSum 100 with 30 already
				// paid in cash leaves 70 that the reward may cover.
				var maxSumCanBeInputInPayment = sum - otherPaymentsSum ?? 0;

				// maxSum is the smaller of the cap and the balance, and only the balance is
				// rounded to 2 places. Example: balance 85.456 and cap 70 give 70; balance 50.456
				// and cap 70 give 50.46.
				var maxSum = customData.Customer.LoyaltyRewardAmount > maxSumCanBeInputInPayment ? maxSumCanBeInputInPayment : Math.Round(customData.Customer.LoyaltyRewardAmount, 2);

				var inputResult = viewManager.ShowExtendedInputDialog(UIResources.LoyaltyServiceName,
					string.Format(UIResources.EnterQuantityWithMaxCurrencySum, maxSum, CoreData.CurrencyName),
					new ExtendedInputDialogSettings
					{
						NumericInputMode = NumericInputMode.Decimal,
						TabTitleNumericString = UIResources.EnterQuantity,
					});

				// Cancelling the dialog, any non-decimal result, or an entry of exactly 0 removes
				// the payment.
				if (!(inputResult is DecimalInputDialogResult decimalResult) || decimalResult.Decimal == 0)
				{
					_paymentProcessorHelper.DeletePayment(order, paymentItem, operationService, credentials);
					return;
				}

				// Only an entry above the balance is replaced by maxSum; any other entry is
				// rounded to 2 places. maxSum goes along as the second argument to
				// ChangePaymentSum.
				var rewardValue = decimalResult.Decimal > customData.Customer.LoyaltyRewardAmount ? maxSum : Math.Round(decimalResult.Decimal, 2);

				_paymentProcessorHelper.ChangePaymentSum(rewardValue, maxSum, order, paymentItem, operationService, credentials);
			}
			catch (Exception ex) when (ex is HttpRequestException || ex is WebException || ex is HttpAuthorizationException)
			{
				if (_settingsHelper.TryGetCredentials(out ICredentials credentials) == false)
				{
					credentials = operationService.GetDefaultCredentials();
				}

				viewManager.ShowErrorPopup(UIResources.CheckEthernetConnection);
				_paymentProcessorHelper.DeletePayment(order, paymentItem, operationService, credentials);
			}
			catch (PaymentActionFailedException)
			{
				if (_settingsHelper.TryGetCredentials(out ICredentials credentials) == false)
				{
					credentials = operationService.GetDefaultCredentials();
				}
				
				_paymentProcessorHelper.DeletePayment(order, paymentItem, operationService, credentials);

				throw;
			}
			catch (Exception)
			{
				if (_settingsHelper.TryGetCredentials(out ICredentials credentials) == false)
				{
					credentials = operationService.GetDefaultCredentials();
				}

				viewManager.ShowErrorPopup(UIResources.ErrorReadingOrReceivingData);
				_paymentProcessorHelper.DeletePayment(order, paymentItem, operationService, credentials);
			}
		}

        /// <summary>
        /// Cancels the loyalty operation through the helper only when the order has stored
        /// CustomData that holds a reward request or accrued bonuses above zero; otherwise deleting
        /// the payment needs no remote call. The final argument to CancelPayment is always false
        /// here.
        /// </summary>
        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
		{
			try
			{
				if (!_customDataService.TryGet(order.Id, out CustomData customData) || customData == null 
					|| customData.ConsumerLoyaltyRequest == null && customData.AccruedBonuses <= 0)
				{
					return;
				}

				_paymentProcessorHelper.CancelPayment(order.Id, customData, TypePayment.Loyalty, false);
			}
			catch (PaymentActionFailedException)
			{
				throw;
			}
			catch (Exception ex) when (ex is HttpRequestException || ex is WebException || ex is HttpAuthorizationException)
			{
				_log.Error($"Error return pay for order {order.Number} ({order.Id}).");
				_log.Error(ex);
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
        /// Delegates the actual charge to the helper, passing viewManager so the helper can show
        /// UI. Every failure leaves as a PaymentActionFailedException: the helper's own message is
        /// kept, network and authorization errors get the service-authorization text, and anything
        /// else gets PayError.
        /// </summary>
        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
		{
			try
			{
				_paymentProcessorHelper.Pay(order, paymentItem, TypePayment.Loyalty, viewManager);
			}
			catch (PaymentActionFailedException error)
			{
				throw new PaymentActionFailedException(error.Message);
			}
			catch (Exception ex) when (ex is HttpRequestException || ex is WebException || ex is HttpAuthorizationException)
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
        /// Same as Pay, but passes a null view manager to the helper because no UI is available in
        /// silent mode.
        /// </summary>
        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
			try
			{
				_paymentProcessorHelper.Pay(order, paymentItem, TypePayment.Loyalty, null);
			}
			catch (PaymentActionFailedException error)
			{
				throw new PaymentActionFailedException(error.Message);
			}
			catch (Exception ex) when (ex is HttpRequestException || ex is WebException || ex is HttpAuthorizationException)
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
        /// Does nothing for a null or empty order id, or when no reward request was stored for the
        /// order. The last argument to CancelPayment is true only when no top-up request exists and
        /// no bonuses above zero were accrued. Example: AccruedBonuses 0 with ConsumeTopupRequest
        /// null gives true; AccruedBonuses 5 gives false.
        /// </summary>
        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
		{
			try
			{
				if (orderId == null || orderId == Guid.Empty)
				{
					return;
				}

				if (!_customDataService.TryGet((Guid)orderId, out CustomData customData) || customData == null || customData.ConsumerLoyaltyRequest == null)
				{
					return;
				}

				_paymentProcessorHelper.CancelPayment(orderId, customData, TypePayment.Loyalty, customData.ConsumeTopupRequest == null && customData.AccruedBonuses <= 0);
			}
			catch (PaymentActionFailedException)
			{
				throw;
			}
			catch (Exception ex) when (ex is HttpRequestException || ex is WebException || ex is HttpAuthorizationException)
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
        /// Follows the same rules and error mapping as ReturnPayment, without a view manager.
        /// </summary>
        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
		{
			try
			{
				if (orderId == null || orderId == Guid.Empty)
				{
					return;
				}

				if (!_customDataService.TryGet((Guid)orderId, out CustomData customData) || customData == null || customData.ConsumerLoyaltyRequest == null)
				{
					return;
				}

				_paymentProcessorHelper.CancelPayment(orderId, customData, TypePayment.Loyalty, customData.ConsumeTopupRequest == null && customData.AccruedBonuses <= 0);
			}
			catch (PaymentActionFailedException)
			{
				throw;
			}
			catch (Exception ex) when (ex is HttpRequestException || ex is WebException || ex is HttpAuthorizationException)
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
        /// Uses the same checks, the same CancelPayment call and the same error mapping as
        /// ReturnPayment.
        /// </summary>
        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
			try
			{
				if (orderId == null || orderId == Guid.Empty)
				{
					return;
				}

				if (!_customDataService.TryGet((Guid)orderId, out CustomData customData) || customData == null || customData.ConsumerLoyaltyRequest == null)
				{
					return;
				}

				_paymentProcessorHelper.CancelPayment(orderId, customData, TypePayment.Loyalty, customData.ConsumeTopupRequest == null && customData.AccruedBonuses <= 0);
			}
			catch (PaymentActionFailedException)
			{
				throw;
			}
			catch (Exception ex) when (ex is HttpRequestException || ex is WebException || ex is HttpAuthorizationException)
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
        /// Same as EmergencyCancelPayment, without a view manager.
        /// </summary>
        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
			try
			{
				if (orderId == null || orderId == Guid.Empty)
				{
					return;
				}

				if (!_customDataService.TryGet((Guid)orderId, out CustomData customData) || customData == null || customData.ConsumerLoyaltyRequest == null)
				{
					return;
				}

				_paymentProcessorHelper.CancelPayment(orderId, customData, TypePayment.Loyalty, customData.ConsumeTopupRequest == null && customData.AccruedBonuses <= 0);
			}
			catch (PaymentActionFailedException)
			{
				throw;
			}
			catch (Exception ex) when (ex is HttpRequestException || ex is WebException || ex is HttpAuthorizationException)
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
        /// Collects nothing; all data this processor needs is gathered in OnPaymentAdded.
        /// </summary>
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Preliminary payment editing is not supported, so a call always throws
        /// NotSupportedException.
        /// </summary>
        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            throw new NotSupportedException();
		}

        /// <summary>
        /// Returns without an order are not supported; there would be no per-order CustomData to
        /// cancel.
        /// </summary>
        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
            throw new NotSupportedException();
        }
    }
}
