/*
 * Builds relative request paths under pos-orders, each keyed by an order's Guid, for
 * ApiClient.PostAsync.
 */
using System;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Api
{
    public static class ApiEndpoints
    {
        public const string PosOrders = "pos-orders";

        /// <summary>
        /// The Guid formats as 32 hyphenated hex digits without braces, giving
        /// pos-orders/{guid}/customer-bindings.
        /// </summary>
        public static string CustomerBindings(Guid orderId) => $"{PosOrders}/{orderId}/customer-bindings";
        public static string PointsRecalculate(Guid orderId) => $"{PosOrders}/{orderId}/actions/points-recalculate";
        public static string MarkAsClosed(Guid orderId) => $"{PosOrders}/{orderId}/actions/mark-as-closed";
        public static string Refunds(Guid orderId) => $"{PosOrders}/{orderId}/refunds";
    }
}
