/*
 * Prepares and sends order data to the loyalty service. GetMagOrderItems flattens an order's live
 * lines into one Item per product number with summed amounts and sums; TrySendOrder reports the
 * bonuses written off by a payment; TrySendAllNotSendedOrders resends each closed order whose
 * custom data is not yet marked sent, building its OrderMag from the front order when needed.
 * Progress is recorded in the shared custom data store through AddOrUpdate, and the OrderSended
 * flag kept there decides which orders later passes pick up.
 */
using System;
using System.Collections.Generic;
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
using Resto.Front.Api.Data.Payments;

namespace Get.Front.BrataRex.Helpers {
    internal class LoyaltyHelper : ILoyaltyHelper {
        private readonly ILoggerService _log;
        private readonly ILoyaltyService _loyaltyService;
        private readonly ICustomDataService _customDataService;

        public LoyaltyHelper(ILoyaltyService loyaltyService, ICustomDataService customDataService, ILoggerService log) {
            _log = log;
            _loyaltyService = loyaltyService;
            _customDataService = customDataService;
        }

        /// <summary>
        /// Only non-deleted lines are read; product lines and compound lines are merged into one
        /// list keyed by product number, with a compound line counted under its primary component.
        /// </summary>
        public List<Item> GetMagOrderItems(IOrder order) {
            try {
                List<Item> orderItems = new List<Item>();
                var modifiersResultSum = decimal.Zero;
                var itemWithModifiersSum = decimal.Zero;
                foreach (var orderItem in order.Items.Where(i => !i.Deleted)) {
                    // Обработка позиции заказа.
                    if (orderItem is IOrderProductItem orderProductItem) {
                        // Replacing a matched entry with a merged one keeps at most one Item per
                        // code, which is what lets SingleOrDefault find a single match.
                        Item itemFromList = orderItems.SingleOrDefault(i => i.ItemCode.Equals(orderProductItem.Product.Number));
                        var itemResultSum = orderProductItem.ResultSum;
                        // Only non-deleted modifiers with a positive cost add to the line, and a
                        // line without a modifier collection adds zero.
                        modifiersResultSum = orderProductItem.AssignedModifiers?.Where(m => !m.Deleted && m.Cost > decimal.Zero).Sum(i => i.ResultSum) ?? default;
                        itemWithModifiersSum = itemResultSum + modifiersResultSum;

                        if (itemFromList != null) {
                            orderItems.Remove(itemFromList);
                        }

                        // ItemPrice holds the running total sum for the code, not a unit price:
                        // lines of amounts 1 and 2 with sums 100 and 200, the second with a 20
                        // modifier, give ItemCount 3 and ItemPrice 320.
                        orderItems.Add(new Item() {
                            ItemCode = orderProductItem.Product.Number,
                            ItemCount = itemFromList != null ? itemFromList.ItemCount + orderProductItem.Amount : orderProductItem.Amount,
                            ItemUnit = orderProductItem.Product.MeasuringUnitName,
                            ItemPrice = itemFromList != null ? (itemFromList.ItemPrice + itemWithModifiersSum) : itemWithModifiersSum,
                        });

                    }

                    // Обработка части состава.
                    if (orderItem is IOrderCompoundItem orderCompoundItem) {
                        // Compound lines take code, unit and sum from the primary component but
                        // the amount and common modifiers from the whole line, and merge with
                        // product lines of the same code.
                        Item itemFromList = orderItems.SingleOrDefault(i => i.ItemCode.Equals(orderCompoundItem.PrimaryComponent.Product.Number));
                        var itemResultSum = orderCompoundItem.PrimaryComponent.ResultSum;
                        modifiersResultSum = orderCompoundItem.CommonModifiers?.Where(m => !m.Deleted && m.Cost > decimal.Zero).Sum(m => m.ResultSum) ?? default;
                        itemWithModifiersSum = itemResultSum + modifiersResultSum;

                        if (itemFromList != null) {
                            orderItems.Remove(itemFromList);
                        }

                        orderItems.Add(new Item() {
                            ItemCode = orderCompoundItem.PrimaryComponent.Product.Number,
                            ItemCount = itemFromList != null ? itemFromList.ItemCount + orderCompoundItem.Amount : orderCompoundItem.Amount,
                            ItemUnit =  orderCompoundItem.PrimaryComponent.Product.MeasuringUnitName,
                            ItemPrice = itemFromList != null ? (itemFromList.ItemPrice + itemWithModifiersSum) : itemWithModifiersSum,
                        });
                    }
                }

                return orderItems;
            }
            catch (Exception) {
                throw;
            }
        }

        public bool TrySendOrder(IOrder order, CustomData customData, IPaymentItem paymentItem) {
            // The payment sum is cut to whole bonuses, so 150.75 sends "150".
            int bonuses = (int)paymentItem.Sum;
            SetLoaylityRequest setLoaylityRequest = new SetLoaylityRequest {
                OrderId = customData.OrderId,
                SellId = CoreData.TerminalGroupId,
                SellAddr = CoreData.TerminalGroupName,
                Bonuses = bonuses.ToString(),
                Mobile = customData.Mobile
            };
            bool orderSended = _loyaltyService.SetLoaylity(setLoaylityRequest);
            // The bonus count and the send result are saved whether or not the call succeeded, so
            // a failed send stays marked as not sent.
            customData.WriteOffBonuses = bonuses;
            customData.OrderSended = orderSended;

            _customDataService.AddOrUpdate(customData);
            return orderSended;
        }

        /// <summary>
        /// Every failure is reported on screen and in the log; the method itself does not throw.
        /// </summary>
        public void TrySendAllNotSendedOrders() {
            try {
                // A null result from the store is treated as an empty list.
                List<CustomData> data = _customDataService.GetAllClosed()?.Where(i => i.OrderClosed && !i.OrderSended)?.ToList() ?? new List<CustomData>();
                if (!data.Any()) {
                    return;
                }

                foreach (var item in data) {
                    // The OrderMag snapshot is built from the front order only when the stored
                    // data does not already carry one.
                    if (item.OrderMag == null) {
                        var order = PluginContext.Operations.TryGetOrderById(item.OrderId);                        
                        // A missing order skips just this entry, leaving it unsent.
                        if (order == null) {
                            _log.Error($"Order {item.OrderNumber} ({item.OrderId}) not found and not will be sended to {CoreData.LoyaltyServiceName} service.");
                            PluginContext.Operations.AddErrorMessage(
                                string.Format(UIResources.OrderNotFoundDataWillNotBeSendedToService, item.OrderNumber, CoreData.LoyaltyServiceName),
                                CoreData.InstanceFullName,
                                null);
                            continue;
                        }
                        item.OrderMag = new OrderMag() {
                            Id = item.OrderId,
                            DtOperation = order.CloseTime.Value,
                            UserId = item.UserId,
                            SellId = CoreData.TerminalGroupId,
                            SellAddr = CoreData.TerminalGroupName,
                            IsReturn = false,
                            Mobile = item.Mobile,
                            ReceiptLink = item.ReceiptLink,
                            Items = GetMagOrderItems(order)
                        };
                    }
                    
                    // Each order goes in its own request, so one rejected send does not hold back
                    // the others.
                    AddLastOrderMagRequest addLastOrderRequest = new AddLastOrderMagRequest() {
                        Orders = new List<OrderMag>() {
                            item.OrderMag
                        }
                    };

                    bool isSended = _loyaltyService.AddLastOrderMag(addLastOrderRequest);
                    // A rejected send only shows a message; nothing is written to the store, so
                    // the order is tried again on the next call.
                    if (!isSended) {
                        PluginContext.Operations.AddErrorMessage(
                            string.Format(UIResources.OrderNotSended, item.OrderNumber, CoreData.LoyaltyServiceName),
                            CoreData.InstanceFullName,
                            null);
                    }
                    else {
                        // The attached OrderMag is stored together with the sent flag.
                        item.OrderSended = isSended;
                        _customDataService.AddOrUpdate(item);
                        _log.Info($"Order {item.OrderNumber} ({item.OrderId}) success sended to {CoreData.LoyaltyServiceName} service.");
                        PluginContext.Operations.AddNotificationMessage(
                            string.Format(UIResources.OrderSended, item.OrderNumber, CoreData.LoyaltyServiceName),
                            CoreData.InstanceFullName,
                            null);
                    }
                }
            }
            catch (Exception ex) {
                // Any exception stops the loop; orders already sent keep their saved state.
                PluginContext.Operations.AddErrorMessage(
                    string.Format(UIResources.ErrorSendingNotSendedOrdersToService, CoreData.LoyaltyServiceName),
                    CoreData.InstanceFullName,
                    null);
                _log.Error(ex);
            }
        }
    }
}
