/*
 * Keeps each order's loyalty guest record in the custom data store in step with the order and the
 * loyalty service. Attaching a guest replaces any existing record. If the old record's order was
 * already closed, its written-off bonuses are refunded through the loyalty service first.
 * Detaching drops the record without a refund. Lookup falls back to the record of the order's
 * group, refunds that record if it is closed, and copies it onto the group's orders so later
 * lookups find it directly. Balance refresh asks the service by the stored mobile number and saves
 * the new balance back to the store.
 */
using System;
using System.Linq;
using Get.Front.BrataRex.Core;
using Get.Front.BrataRex.Data.Dto.Core;
using Get.Front.BrataRex.Data.Dto.HttpRequest;
using Get.Front.BrataRex.Data.Interfaces.Helpers;
using Get.Front.BrataRex.Data.Interfaces.Services;
using Get.Front.BrataRex.Extensions;
using Get.Front.BrataRex.Localization;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Get.Front.BrataRex.Helpers
{
    internal class OrderHelper : IOrderHelper
    {
        private readonly ILoggerService _log;
        private readonly ILoyaltyService _loyaltyService;
        private readonly ISettingsHelper _settingsHelper;
        private readonly ICustomDataService _customDataService;

        public OrderHelper(ILoggerService loggerService, ISettingsHelper settingsHelper, ILoyaltyService loyaltyService, ICustomDataService customDataService)
        {
            _log = loggerService;
            _settingsHelper = settingsHelper;
            _loyaltyService = loyaltyService;
            _customDataService = customDataService;
        }

        public bool TryAddGuest((IOrder order, IOperationService operationService, IViewManager viewManager) tuple, Get.Front.BrataRex.Data.Dto.HttpResponse.GetLoyaltyResponse getLoyaltyResponse)
        {
            try
            {
                // An existing record for this order is dropped before the new guest is attached.
                // When that record's order was closed, its write-off is refunded first, and a
                // failed refund keeps the old record and returns false.
                if (_customDataService.TryGet(tuple.order.Id, out var customData))
                {
                    var setLoaylityRequest = new SetLoaylityRequest
                    {
                        OrderId = customData.OrderId,
                        SellId = CoreData.TerminalGroupId,
                        SellAddr = CoreData.TerminalGroupName,
                        Bonuses = customData.WriteOffBonuses.ToString(),
                        Mobile = customData.Mobile
                    };
                    // SetLoaylity runs only for a closed record. For an open record the && skips
                    // the service call and the record is simply replaced.
                    if (customData.OrderClosed && !_loyaltyService.SetLoaylity(setLoaylityRequest, true))
                    {
                        PluginContext.Operations.AddErrorMessage(string.Format(UIResources.AddGuesetErrorRefund, tuple.order.Number), CoreData.InstanceFullName);
                        return false;
                    }
                    _customDataService.Remove(tuple.order.Id);
                }

                // A new record is built for the found guest. It starts open and unsent,
                // with zero bonuses written off and the balance from the lookup.
                customData = new CustomData
                {
                    OrderId = tuple.order.Id,
                    OrderNumber = tuple.order.Number,
                    UserId = getLoyaltyResponse.UserId,
                    OrderClosed = false,
                    OrderSended = false,
                    WriteOffBonuses = 0,
                    BonusBalance = getLoyaltyResponse.BonusBalance,
                    Mobile = getLoyaltyResponse.Mobile,
                    ReceiptLink = null
                };

                // If the store rejects the new record, the order ends up with no guest at all,
                // because any old record was already removed above.
                if (!_customDataService.TryAdd(customData))
                {
                    PluginContext.Operations.AddErrorMessage(UIResources.AddGuestFailed, CoreData.InstanceFullName);
                    _log.Error(string.Format("Failed to add guest to order #{0}({1}).", tuple.order.Number, tuple.order.Id));
                    return false;
                }

                PluginContext.Operations.AddNotificationMessage(string.Format(UIResources.AddGuestResult, customData.Mobile, customData.UserId), CoreData.InstanceFullName);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including one from the refund call or the store, becomes a popup
                // and a false result instead of being rethrown.
                tuple.viewManager.ShowOkPopup(CoreData.LoyaltyServiceName, UIResources.AddGuestError);
                _log.Error(ex, "");
                return false;
            }
        }

        public void RemoveGuest((IOrder order, IOperationService operationService, IViewManager viewManager) tuple)
        {
            // Only the store record is removed. No refund is sent, even when the record's order
            // was closed.
            if (!_customDataService.TryGet(tuple.order.Id, out _))
            {
                return;
            }
            _customDataService.Remove(tuple.order.Id);
            _log.Info(string.Format("Guest removed from order #{0}({1})", tuple.order.Number, tuple.order.Id));
            tuple.viewManager.ShowOkPopup(CoreData.LoyaltyServiceName, UIResources.RemoveGuestSuccess);
        }

        /// <summary>
        /// Looks up the order's own id first and then its group id. Returns false only when neither
        /// id has a record.
        /// </summary>
        public bool TryGetTngClientFromOrder(IOrder order, out CustomData customData)
        {
            if (!_customDataService.TryGet(order.Id, out customData))
            {
                if (!order.GroupOrderId.HasValue || !_customDataService.TryGet(order.GroupOrderId.Value, out customData) || customData is null)
                {
                    return false;
                }
                // A closed group record means bonuses were already written off. They are refunded,
                // and the record is reset to open with zero balance and zero write-off before it
                // is copied. A failed refund throws, so the caller gets an exception rather than
                // false.
                if (customData.OrderClosed)
                {
                    var setLoaylityRequest = new SetLoaylityRequest
                    {
                        OrderId = customData.OrderId,
                        SellId = CoreData.TerminalGroupId,
                        SellAddr = CoreData.TerminalGroupName,
                        Mobile = customData.Mobile,
                        Bonuses = customData.WriteOffBonuses.ToString()
                    };

                    if (!_loyaltyService.SetLoaylity(setLoaylityRequest, true))
                    {
                        throw new Exception($"Failed send refund by order {order.Number}({order.Id})(groupOrderId:{order.GroupOrderId.Value}).");
                    }

                    customData = new CustomData
                    {
                        OrderId = customData.OrderId,
                        OrderNumber = customData.OrderNumber,
                        UserId = customData.UserId,
                        Mobile = customData.Mobile,
                        ReceiptLink = null,
                        OrderClosed = false,
                        OrderSended = false,
                        BonusBalance = 0,
                        WriteOffBonuses = 0
                    };

                    // The reset record is saved under the group record's own order id, not under
                    // this order's id.
                    _customDataService.AddOrUpdate(customData);
                }
                // Stores a copy of the group record under the id of each order of the group (this
                // order's last), so later lookups find it directly without the group fallback.
                foreach (var groupOrder in PluginContext.Operations.GetOrders(false, false).Where(o => o.GroupOrderId.HasValue && o.GroupOrderId.Value.Equals(order.GroupOrderId.Value)).OrderBy(o => o.Id.Equals(order.Id)).ToList())
                {
                    // The guest fields on the right come from the previous copy, which holds the
                    // same values, so every copy carries the group record's data. After the loop,
                    // customData is this order's copy when the order is among those returned.
                    customData = new CustomData
                    {
                        OrderId = groupOrder.Id,
                        OrderNumber = groupOrder.Number,
                        UserId = customData.UserId,
                        OrderClosed = customData.OrderClosed,
                        OrderSended = customData.OrderSended,
                        BonusBalance = customData.BonusBalance,
                        Mobile = customData.Mobile,
                        ReceiptLink = customData.ReceiptLink,
                        WriteOffBonuses = customData.WriteOffBonuses
                    };
                    _customDataService.AddOrUpdate(customData);
                }
            }

            // The record is rewritten only when the stored order number differs from the order's
            // current number.
            if (!customData.OrderNumber.Equals(order.Number))
            {
                customData.OrderNumber = order.Number;
                _customDataService.AddOrUpdate(customData);
            }

            return true;
        }

        /// <summary>
        /// Returns false when the order has no record or the service gives no answer. On success,
        /// customData is read back from the store after the save.
        /// </summary>
        public bool UpdateBonusBalance((IOrder order, IOperationService operationService, IViewManager viewManager) tuple, out CustomData customData)
        {
            if (!_customDataService.TryGet(tuple.order.Id, out customData))
            {
                return false;
            }
            var loyalty = _loyaltyService.GetLoyalty(new GetLoyaltyRequest
            {
                Mobile = customData.Mobile,
            });
            if (loyalty is null)
            {
                // The message shows the balance still stored, because the lookup returned nothing.
                PluginContext.Operations.AddErrorMessage(
                    string.Format(UIResources.CheckBalanceFailed, customData.BonusBalance), CoreData.InstanceFullName);
                return false;
            }

            customData.BonusBalance = loyalty.BonusBalance;
            _customDataService.AddOrUpdate(customData);

            return _customDataService.TryGet(tuple.order.Id, out customData);
        }
    }
}
