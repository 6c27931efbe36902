/*
 * Helpers over front orders: building the purchase list sent to the loyalty service, reading and
 * writing the plugin's JSON external data on an order, and adding or removing the loyalty
 * discount. The per-item sums of applied discounts are split by sign: positive values count as an
 * item's discount, while negative values count as markup and are subtracted from the item's
 * ResultSum. Order edits go through an edit session submitted with default credentials fetched
 * once, when the helper is created. BuildPurchases and TryGetExternalData catch exceptions, log
 * them and return null, and TrySaveExternalData logs and swallows its failures, whereas
 * ApplySelnorenDiscount lets its errors propagate to the caller.
 */
using Get.Plugin.Loyalty.Briraria.Selnoren.Configuration;
using Get.Plugin.Loyalty.Briraria.Selnoren.Dtos.Common;
using Get.Plugin.Loyalty.Briraria.Selnoren.Interfaces;
using Get.Plugin.Loyalty.Briraria.Selnoren.Models;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Helpers
{
    public class OrderHelper : IOrderHelper
    {
        private readonly Resto.Front.Api.ILog _logger;
        /// <summary>
        /// Fetched once at construction and reused for every SubmitChanges and AddOrderExternalData
        /// call.
        /// </summary>
        private readonly ICredentials _credentials = Resto.Front.Api.PluginContext.Operations.GetDefaultCredentials();

        public OrderHelper(Resto.Front.Api.ILog logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Sums every negative per-item value across all applied discounts and returns the
        /// magnitude. Example: values -5, 10 and -3 give 8; an empty sequence gives 0.
        /// </summary>
        public decimal CalculateTotalMarkup(IEnumerable<IAppliedDiscountItem> appliedDiscounts)
        {
            decimal totalMarkup = 0;

            foreach (var appliedDiscount in appliedDiscounts)
            {
                foreach (var sum in appliedDiscount.DiscountSumByOrderItemId.Values.Where(i => i < 0))
                {
                    totalMarkup += sum;
                }
            }

            return Math.Abs(totalMarkup);
        }

        /// <summary>
        /// Emits one Purchase per product or compound line, each followed by its modifiers with
        /// parentItemId set to that line's id; items of any other kind add nothing. Returns null if
        /// anything throws.
        /// </summary>
        public List<Purchase> BuildPurchases(IOrder order)
        {
            try
            {
                var purchases = new List<Purchase>();
                foreach (var item in order.Items)
                {
                    // Computed for every item, including items that match neither branch below.
                    decimal itemDiscount = CalculateItemDiscount(item.Id, order.AppliedDiscounts);

                    if (item is IOrderProductItem productItem)
                    {
                        // resultSum is ResultSum minus the item's markup, while total is the
                        // undiscounted Amount times Price. Example: Amount 2, Price 150 and
                        // ResultSum 330 with a -30 markup give resultSum 300 and total 300.
                        purchases.Add(new Purchase(
                            productItemId: productItem.Id,
                            productId: productItem.Product.Id,
                            resultSum: productItem.ResultSum - CalculateOrderItemMarkup(productItem.Id, order.AppliedDiscounts),
                            productName: productItem.Product.Name,
                            quantity: productItem.Amount,
                            price: productItem.Price,
                            unitName: productItem.Product.MeasuringUnitName,
                            discountAmount: itemDiscount,
                            parentItemId: null,
                            orderId: order.Id,
                            surcharges: null,
                            total: productItem.Amount * productItem.Price,
                            size: productItem.Size?.MenuIndex,                            
                            sizeName: productItem.Size?.Name
                        ));

                        foreach (var modifier in productItem.AssignedModifiers)
                        {
                            AddModifierPurchase(purchases, modifier, productItem.Id, order);
                        }
                    }
                    else if (item is IOrderCompoundItem compoundItem)
                    {
                        // A compound line takes its product, name, price and ResultSum from the
                        // primary component, but its quantity and size from the compound item.
                        var primaryComponent = compoundItem.PrimaryComponent;
                        purchases.Add(new Purchase(
                            productItemId: compoundItem.Id,
                            productId: primaryComponent.Product.Id,
                            resultSum: primaryComponent.ResultSum - CalculateOrderItemMarkup(compoundItem.Id, order.AppliedDiscounts),
                            productName: primaryComponent.Product.Name,
                            quantity: compoundItem.Amount,
                            price: primaryComponent.Price,
                            unitName: primaryComponent.Product.MeasuringUnitName,
                            discountAmount: itemDiscount,
                            parentItemId: null,
                            orderId: order.Id,
                            surcharges: null,
                            total: compoundItem.Amount * primaryComponent.Price,
                            size: compoundItem.Size?.MenuIndex,                            
                            sizeName: compoundItem.Size?.Name
                        ));

                        foreach (var modifier in compoundItem.CommonModifiers)
                        {
                            // Common modifiers are linked to the compound item's own id, the
                            // productItemId of the compound line.
                            AddModifierPurchase(purchases, modifier, compoundItem.Id, order);
                        }
                    }
                }

                return purchases;
            }
            catch (Exception ex)
            {
                _logger.Error($"Error in {nameof(BuildPurchases)}: {ex}");
                return null;
            }
        }


        /// <summary>
        /// Returns null when the order has no data under the plugin key, the stored string is
        /// empty, or the lookup or deserialization throws.
        /// </summary>
        public ExternalDataInfo TryGetExternalData(Guid orderId)
        {
            try
            {
                var order = Resto.Front.Api.PluginContext.Operations.GetOrderById(orderId);
                var json = Resto.Front.Api.PluginContext.Operations.TryGetOrderExternalDataByKey(order, SelnorenLoyaltyPlugin.ExternalDataKey);
                return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<ExternalDataInfo>(json);
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to deserialize external data for order {orderId}: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Serializes the data and stores it under the plugin key; failures are logged and
        /// swallowed, so the caller cannot tell whether the save succeeded.
        /// </summary>
        public void TrySaveExternalData(ExternalDataInfo externalData, Guid orderId)
        {
            try
            {
                IOrder order = Resto.Front.Api.PluginContext.Operations.GetOrderById(orderId);
                Resto.Front.Api.PluginContext.Operations.AddOrderExternalData(
                    SelnorenLoyaltyPlugin.ExternalDataKey,
                    JsonSerializer.Serialize(externalData),
                    false,
                    order,
                    _credentials);
                if (PluginSettingsHelper.FullLog)
                {
                    _logger.Info("Successfully saved external data");
                }
            }
            catch (Exception ex)
            {
                _logger.Info($"Failed to save external data for order {orderId}: {ex}");
            }
        }

        public void ApplySelnorenDiscount(IOrder order, decimal selnorenDiscount)
        {
            // Looked up on the order as the caller passed it, before the order is fetched again
            // below.
            var existingDiscount = order.Discounts
                .FirstOrDefault(i => i.DiscountType.Id == PluginSettingsHelper.SelnorenDiscountId);

            var selnorenDiscountType = Resto.Front.Api.PluginContext.Operations.GetDiscountTypes()
                .FirstOrDefault(i => i.Id == PluginSettingsHelper.SelnorenDiscountId);

            // A missing discount type throws before any edit session is created, so the order is
            // left untouched.
            if (selnorenDiscountType == null)
            {
                _logger.Error($"SELNOREN DiscountType not found. Id={PluginSettingsHelper.SelnorenDiscountId}");
                throw new Component.ExternalOperations.Exeptions.ExternalOperationException(
                    2041,
                    "SELNOREN DiscountType not found");
            }

            var editSession = Resto.Front.Api.PluginContext.Operations.CreateEditSession();
            // The order is fetched again for the edit session, and once more after a delete, so
            // that the new discount is added against the current state.
            order = Resto.Front.Api.PluginContext.Operations.GetOrderById(order.Id);

            // The first existing loyalty discount is deleted before the new sum is added, so a
            // repeated call replaces the amount rather than stacking a second discount.
            if (existingDiscount != null)
            {
                editSession.DeleteDiscount(existingDiscount, order);
                order = Resto.Front.Api.PluginContext.Operations.GetOrderById(order.Id);
            }

            editSession.AddFlexibleSumDiscount(selnorenDiscount, selnorenDiscountType, order);
            Resto.Front.Api.PluginContext.Operations.SubmitChanges(editSession, _credentials);
        }


        /// <summary>
        /// Deletes the loyalty discount, if present, and the external data in one submitted
        /// session; the external-data delete is requested even when no discount is found.
        /// Exceptions are logged.
        /// </summary>
        public void RemoveSelnorenDiscount(IOrder order)
        {
            try
            {
                var editSession = Resto.Front.Api.PluginContext.Operations.CreateEditSession();
                order = Resto.Front.Api.PluginContext.Operations.GetOrderById(order.Id);
                var discount = order.Discounts
                    .FirstOrDefault(i => i.DiscountType.Id == PluginSettingsHelper.SelnorenDiscountId);

                if (discount != null)
                {
                    _logger.Info($"Deleting discount (ID: {discount.DiscountType?.Id}, Name: {discount.DiscountType?.Name})");
                    editSession.DeleteDiscount(discount, order);
                }

                editSession.DeleteOrderExternalData(SelnorenLoyaltyPlugin.ExternalDataKey, order);
                Resto.Front.Api.PluginContext.Operations.SubmitChanges(editSession, _credentials);
            }
            catch (Exception ex)
            {
                _logger.Error($"{ex}");
            }
        }


        /// <summary>
        /// The modifier's discount and markup are looked up by the modifier's own id; size fields
        /// stay null and parentItemId links it to its line.
        /// </summary>
        private void AddModifierPurchase(List<Purchase> purchases, IOrderModifierItem modifier, Guid productItemId, IOrder order)
        {
            decimal modifierDiscount = CalculateItemDiscount(modifier.Id, order.AppliedDiscounts);

            purchases.Add(new Purchase(
                productItemId: modifier.Id,
                productId: modifier.Product.Id,
                resultSum: modifier.ResultSum - CalculateOrderItemMarkup(modifier.Id, order.AppliedDiscounts),
                productName: modifier.Product.Name,
                quantity: modifier.Amount,
                price: modifier.Price,
                unitName: modifier.Product.MeasuringUnitName,
                discountAmount: modifierDiscount,
                parentItemId: productItemId,
                orderId: order.Id,
                surcharges: null,
                total: modifier.Amount * modifier.Price,
                size: null,
                sizeName: null
            ));
        }


        /// <summary>
        /// Adds the positive values for this item from each applied discount; an item missing from
        /// every map gives 0. Example: values 20 and -5 give 20.
        /// </summary>
        private decimal CalculateItemDiscount(Guid orderItemId, IEnumerable<IAppliedDiscountItem> appliedDiscounts)
        {
            decimal discountSum = 0;

            foreach (var appliedDiscount in appliedDiscounts)
            {
                if (appliedDiscount.DiscountSumByOrderItemId.TryGetValue(orderItemId, out var sum) && sum > 0)
                {
                    discountSum += sum;
                }
            }

            return discountSum;
        }

        /// <summary>
        /// Counterpart of CalculateItemDiscount that adds the negative values and returns their
        /// magnitude. Example: values 20 and -5 give 5.
        /// </summary>
        private decimal CalculateOrderItemMarkup(Guid orderItemId, IEnumerable<IAppliedDiscountItem> appliedDiscounts)
        {
            decimal markupSum = 0;

            foreach (var appliedDiscount in appliedDiscounts)
            {
                if (appliedDiscount.DiscountSumByOrderItemId.TryGetValue(orderItemId, out var sum) && sum < 0)
                {
                    markupSum += sum;
                }
            }

            return Math.Abs(markupSum);
        }

    }
}
