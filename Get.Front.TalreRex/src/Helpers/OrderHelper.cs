/*
 * Keeps loyalty records, stored per order id through the custom-data service, in step with the
 * clients attached to front-end orders. Adding a guest attaches the client, replaces any stored
 * record and posts a balance notice. Removing either detaches clients or drops the record. An
 * order without its own record falls back to its group's record: any pending loyalty and top-up
 * requests are sent back as refunds, then each open order in the group is given its own copy.
 * Balance refresh reloads figures from the loyalty service by membership number. Client changes
 * need credentials from the settings helper; without them those methods return false.
 */
using System;
using System.Linq;
using Get.Front.TalreRex.Core;
using Get.Front.TalreRex.Data.Dto.Core;
using Get.Front.TalreRex.Data.Dto.HttpRequests;
using Get.Front.TalreRex.Data.Dto.HttpResponses;
using Get.Front.TalreRex.Data.Interfaces.Helpers;
using Get.Front.TalreRex.Data.Interfaces.Services;
using Get.Front.BrataRex.Localization;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Get.Front.TalreRex.Helpers
{
	internal class OrderHelper : IOrderHelper
	{
		private ILoggerService _logService;
		private readonly ILoyaltyService _loyaltyService;
		private readonly ICustomDataService _customDataService;
		private readonly ISettingsHelper _settingsHelper;

		public OrderHelper(ILoggerService log, ILoyaltyService loyaltyService, ICustomDataService customDataService, ISettingsHelper settingsHelper)
		{
			_logService = log;
			_loyaltyService = loyaltyService;
			_customDataService = customDataService;
			_settingsHelper = settingsHelper;
		}

		/// <summary>
		/// Returns false only when credentials are missing. Otherwise it returns true, either at
		/// once for an order with no customers or after removing every client whose id still
		/// resolves. Unresolved ids are skipped.
		/// </summary>
		public bool RemoveClientsFromOrder((IOrder order, IOperationService operationService, IViewManager viewManager) tuple)
		{
			if (!_settingsHelper.TryGetCredentials(out var userCredentials))
			{
				return false;
			}

			if (tuple.order.CustomerIds.Count == 0) return true;

			foreach (var item in tuple.order.CustomerIds)
			{
				IClient customer = PluginContext.Operations.TryGetClientById(item);
				if (customer == null) continue;
				tuple.operationService.RemoveOrderClient(tuple.order, customer, userCredentials);
				// The order is re-read after each removal so the next call works on current state.
				// The foreach still walks the collection taken from the original order.
				tuple.order = PluginContext.Operations.GetOrderById(tuple.order.Id);
			}

			return true;
		}

		/// <summary>
		/// Does nothing, and shows no popup, when the order has no stored record. Clients attached
		/// to the order are left untouched.
		/// </summary>
		public void RemoveGuest((IOrder order, IOperationService operationService, IViewManager viewManager) tuple)
		{
			if (!_customDataService.TryGet(tuple.order.Id, out var _)) return;
			_customDataService.Remove(tuple.order.Id);
			_logService.Info($"Guest removed from order #{tuple.order.Number}({tuple.order.Id})");
			tuple.viewManager.ShowOkPopup(UIResources.LoyaltyServiceName, UIResources.RemoveGuestSuccess);
		}

		public bool TryAddGuest((IOrder order, IOperationService operationService, IViewManager viewManager, IClient client) tuple, (GetCustomerResponse guestResponse, GetCustomerByMemberShipNumberResponse customerInfo) guestData)
		{
			if (!_settingsHelper.TryGetCredentials(out var userCredentials))
			{
				return false;
			}

			if (!tuple.operationService.AddClientToOrder(tuple.order, tuple.client, userCredentials))
			{
				return false;
			}

			// Any earlier record for this order is dropped, so the new one starts with no pending
			// requests and zero accrued bonuses.
			if (_customDataService.TryGet(tuple.order.Id, out var _))
			{
				_customDataService.Remove(tuple.order.Id);
			}

			var customData = new CustomData
			{
				OrderId = tuple.order.Id,
				OrderNumber = tuple.order.Number,
				Customer = guestData.customerInfo,
				MembershipNo = guestData.guestResponse.MembershipNumber,
				ConsumeTopupRequest = null,
				ConsumerLoyaltyRequest = null,
				AccruedBonuses = 0
			};
			// If storing fails, the client stays attached to the order. The failure is reported in
			// the front UI and in the log.
			if (!_customDataService.TryAdd(customData))
			{
				PluginContext.Operations.AddErrorMessage(UIResources.AddGuestFailed, CoreData.InstanceFullName);
				_logService.Error($"Failed to add guest to order #{tuple.order.Number}({tuple.order.Id}).");
				return false;
			}
			
			// Each balance is rounded to two decimals before display, so 7.456 shows as 7.46.
			PluginContext.Operations.AddNotificationMessage(
				string.Format(
					UIResources.BalanceInfo,
					Math.Round(customData.Customer.LoyaltyRewardAmount, 2),
					CoreData.CurrencyName,
					Math.Round(customData.Customer.LoyaltyPointRemaining, 2),
					Math.Round(customData.Customer.TopupBalance, 2)),
				CoreData.InstanceFullName);
			return true;
		}

		/// <summary>
		/// Prefers the record stored under the order's own id. Only when that is missing does it
		/// use the record under the group order id, which sends refunds and copies the record to
		/// the group's orders. Returns false when neither record exists.
		/// </summary>
		public bool TryGetLoyaltyClientFromOrder(IOrder order, out CustomData customData)
		{
			if (!_customDataService.TryGet(order.Id, out customData))
			{
				if (!order.GroupOrderId.HasValue || !_customDataService.TryGet(order.GroupOrderId.Value, out customData) || customData == null)
				{
					return false;
				}

				// The loyalty request is refunded before the top-up. Each successful refund is
				// saved with that request cleared, so a later failure that throws leaves the
				// completed refund recorded. The request's remark or reference is overwritten with
				// the refunding order number.
				if (customData.ConsumerLoyaltyRequest != null)
				{
					customData.ConsumerLoyaltyRequest.Remarks = $"Refund by order #{order.Number}";
					
					if (!_loyaltyService.ConsumerLoyalty(customData.ConsumerLoyaltyRequest, true))
					{
						throw new Exception($"Failed send refund (ConsumerLoyalty) by order {order.Number}({order.Id})(groupOrderId:{order.GroupOrderId.Value}).");
					}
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

				if (customData.ConsumeTopupRequest != null)
				{
					customData.ConsumeTopupRequest.ReferenceNo = $"Refund by order #{order.Number}";
					
					if (!_loyaltyService.ConsumerTopup(customData.ConsumeTopupRequest, true))
					{
						throw new Exception($"Failed send refund (ConsumerTopup) by order {order.Number}({order.Id})(groupOrderId:{order.GroupOrderId.Value}).");
					}
					customData = new CustomData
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

				// Every open order in the same group gets its own entry with loyalty and top-up
				// requests cleared; this order's comes last, so it is the record returned.
				foreach (var groupOrder in PluginContext.Operations.GetOrders(false, false).Where(o => o.GroupOrderId.HasValue && o.GroupOrderId.Value.Equals(order.GroupOrderId.Value)).OrderBy(o => o.Id.Equals(order.Id)).ToList())
				{
					// Bonuses, membership and customer are copied from the previous iteration's
					// record, which on the first pass is the group record.
					customData = new CustomData
					{
						OrderId = groupOrder.Id,
						OrderNumber = groupOrder.Number,
						AccruedBonuses = customData.AccruedBonuses,
						MembershipNo = customData.MembershipNo,
						Customer = customData.Customer,
						ConsumerLoyaltyRequest = null,
						ConsumeTopupRequest = null
					};
					_customDataService.AddOrUpdate(customData);
				}
			}

			// Brings the stored order number up to the current one. A record holding number 15
			// read through order 17 is saved again with 17.
			if (!customData.OrderNumber.Equals(order.Number))
			{
				customData.OrderNumber = order.Number;
				_customDataService.AddOrUpdate(customData);
			}

			return true;
		}
		
		/// <summary>
		/// Returns false when the order has no record or the membership lookup returns null. The
		/// error text uses the stored reward amount, since no fresh figures exist.
		/// </summary>
		public bool UpdateBonusBalance((IOrder order, IOperationService operationService, IViewManager viewManager) tuple, out CustomData customData)
		{
			if (!_customDataService.TryGet(tuple.order.Id, out customData))
			{
				return false;
			}

			var customer = _loyaltyService.GetCustomerByMemberShipNumber(new GetCustomerByMemberShipNumberRequest
			{
				MembershipNo = customData.MembershipNo
			});

			if (customer == null)
			{
				PluginContext.Operations.AddErrorMessage(
					string.Format(
						UIResources.CheckBalanceFailed, 
						customData.Customer.LoyaltyRewardAmount), 
					CoreData.InstanceFullName);
				return false;
			}

			customData.Customer.LoyaltyPointRemaining = customer.LoyaltyPointRemaining;
			customData.Customer.LoyaltyRewardAmount = customer.LoyaltyRewardAmount;
			customData.Customer.TopupBalance = customer.TopupBalance;
			_customDataService.AddOrUpdate(customData);

			// Reads the record again so the out value reflects what the service holds after the
			// update.
			return _customDataService.TryGet(tuple.order.Id, out customData);
		}
	}
}
