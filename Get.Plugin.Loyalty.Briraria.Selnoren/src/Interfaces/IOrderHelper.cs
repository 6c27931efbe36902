/*
 * Declares order operations for the loyalty flow: applying and removing the Selnoren discount,
 * building purchase lists from an order, and summing markup over applied discounts. It also reads
 * and saves external data keyed by the order's Guid.
 */
using System;
using System.Collections.Generic;
using Get.Component.KioskExternalOperations.Models.Loyalty;
using Get.Plugin.Loyalty.Briraria.Selnoren.Core;
using Get.Plugin.Loyalty.Briraria.Selnoren.Dtos.Common;
using Get.Plugin.Loyalty.Briraria.Selnoren.Models;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Interfaces
{
    public interface IOrderHelper
    {
        void ApplySelnorenDiscount(IOrder order, decimal selnorenDiscount);
        List<Purchase> BuildPurchases(IOrder order);
        void RemoveSelnorenDiscount(IOrder order);
        ExternalDataInfo TryGetExternalData(Guid orderId);
        decimal CalculateTotalMarkup(IEnumerable<IAppliedDiscountItem> appliedDiscounts);
        void TrySaveExternalData(ExternalDataInfo externalData, Guid orderId);
    }
}
