/*
 * Reports the closing and refunding of loyalty-tracked orders to a remote service. An order is
 * tracked when it holds JSON external data under the plugin's key. OnOrderClosed posts a
 * mark-as-closed call carrying the stored points total. OnReturnOrder and OrderDeleted both route
 * into CancelPayment, which posts a refund, or a zero-amount close for an order deleted before it
 * was closed. Two static id lists, shared by every instance, stop a close or refund from being
 * sent twice: the closed list is reseeded whenever an instance is constructed, and the refunded
 * list lives only in memory.
 */
using Get.Plugin.Loyalty.Briraria.Selnoren.Api;
using Get.Plugin.Loyalty.Briraria.Selnoren.Dtos.Requests;
using Get.Plugin.Loyalty.Briraria.Selnoren.Interfaces;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Handler
{
    public class OrderHandler : IOrderHandler
    {
        private readonly Resto.Front.Api.ILog _logger;
        private readonly IOrderHelper _orderHelper;
        private readonly IApiClient _apiClient;
        /// <summary>
        /// Ids already refunded on the service; for a storno order this is the original order's id.
        /// It is static and never reloaded, so it starts empty each time the plugin loads.
        /// </summary>
        private static readonly List<Guid> _refundedOrdersIds = new List<Guid>();
        /// <summary>
        /// Ids of orders already reported as closed; not readonly because each constructor call
        /// replaces the whole list with a fresh query.
        /// </summary>
        private static List<Guid> _closedOrdersIds = new List<Guid>();

        public OrderHandler(Resto.Front.Api.ILog logger, IOrderHelper orderHelper, IApiClient apiClient)
        {
            _logger = logger;
            _orderHelper = orderHelper;
            _apiClient = apiClient;
            // Seeds the list with closed orders that already carry plugin external data, so orders
            // closed before the plugin loaded are not reported as closed again.
            _closedOrdersIds = Resto.Front.Api.PluginContext.Operations.GetOrders(false, true)
                .Where(i => i.Status == Resto.Front.Api.Data.Orders.OrderStatus.Closed)
                .Where(o => !string.IsNullOrEmpty(Resto.Front.Api.PluginContext.Operations.TryGetOrderExternalDataByKey(o, SelnorenLoyaltyPlugin.ExternalDataKey)))
                .Select(o => o.Id).ToList();
        }

        public void OnOrderClosed(Resto.Front.Api.Data.Orders.IOrder order)
        {
            try
            {
                // Repeated close events for one order exit here; the id is added before the
                // request is sent, so a failed post is not retried by a later event.
                if (_closedOrdersIds.Contains(order.Id))
                {
                    return;
                }
                _closedOrdersIds.Add(order.Id);
                var externalData = _orderHelper.TryGetExternalData(order.Id);
                if (_logger == null)
                {
                    Resto.Front.Api.PluginContext.Log.Error("Logger is null");
                }
                if (externalData == null)
                {
                    _logger.Warn($"Exit {nameof(OnOrderClosed)}: External data not found for Order #{order.Number}[{order.Id}].");
                    return;
                }

                // The amount is the points total from the last recalculation, as stored in the
                // order's external data.
                var request = new MarkAsClosedOrRefundRequest(Amount: externalData.PointsRecalculateResponse.Total);

                // .Result blocks the calling thread until the post finishes; an exception thrown
                // by the post reaches the catch below.
                if (_apiClient.PostAsync<MarkAsClosedOrRefundRequest, bool>(ApiEndpoints.MarkAsClosed(order.Id), request).Result)
                {
                    Resto.Front.Api.PluginContext.Log.Info($"Order #{order.Number}[{order.Id}] successfully closed and sent to the SELNOREN server.");

                    // If the order itself was listed as refunded, Remove takes it out; otherwise,
                    // for a storno order, the original order's id is removed instead. Example:
                    // refund recorded for O, then storno order S with StornedOrderId O closes:
                    // Remove(S) is false, so O is removed.
                    if (!_refundedOrdersIds.Remove(order.Id) && order.StornedOrderId.HasValue)
                    {
                        var relatedOrderId = order.StornedOrderId.GetValueOrDefault();
                        Resto.Front.Api.PluginContext.Log.Info($"Order #{order.Number}[{order.Id}][{relatedOrderId}] is removed from the return list.");
                        _refundedOrdersIds.Remove(relatedOrderId);
                    }
                }
                else
                {
                    _logger.Error($"Error closing order #{order.Number}[{order.Id}].");
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Error closing order #{order.Number}[{order.Id}].\n{ex.Message}\n{ex.StackTrace}");
            }
        }



        public void OnReturnOrder((Resto.Front.Api.Data.Orders.IOrder modifiedOrder, Guid processedOrderId, IUser user) tuple)
        {
            try
            {
                // Exceptions from CancelPayment are logged here instead of reaching the caller.
                CancelPayment(tuple.modifiedOrder, nameof(OnReturnOrder));
            }
            catch (Exception ex)
            {
                _logger.Error($"{ex}");
            }
        }

        public void CancelPayment(Resto.Front.Api.Data.Orders.IOrder order, string source)
        {
            _logger.Warn($"Start {nameof(CancelPayment)}. Order #{order.Number}[{order.Id}]. Source: {source}");
            // Skips when the order, or the order it reverses, is already recorded as refunded.
            if (_refundedOrdersIds.Contains(order.Id) || (order.StornedOrderId.HasValue && _refundedOrdersIds.Contains(order.StornedOrderId.Value)))
            {
                _logger.Warn($"Order #{order.Number}[{order.Id}] is already refunded or has a refunded related order. Source: {source}");
                return;
            }

            var externalData = _orderHelper.TryGetExternalData(order.Id);

            if (externalData == null)
            {
                _logger.Warn($"External data not found for Order #{order.Number}[{order.Id}]. Source: {source}");
                return;
            }

            // Only deletions of orders never seen as closed take this path; a return of an
            // unclosed order still falls through to a refund.
            if (!_closedOrdersIds.Contains(order.Id) && source == nameof(OrderDeleted))
            {
                _logger.Warn($"Order #{order.Number}[{order.Id}] was deleted before closing. Source: {source}");

                var closeRequest = new MarkAsClosedOrRefundRequest(Amount: 0);
                // The result is discarded and neither id list is updated.
                _ = _apiClient.PostAsync<MarkAsClosedOrRefundRequest, bool>(ApiEndpoints.MarkAsClosed(order.Id), closeRequest).Result;
                return;
            }

            // A storno order refunds the original order's id on the service, and that id is the one
            // recorded as refunded.
            var idToRefund = order.StornedOrderId ?? order.Id;

            var refundRequest = new MarkAsClosedOrRefundRequest(Amount: externalData.PointsRecalculateResponse.Total);

            if (_apiClient.PostAsync<MarkAsClosedOrRefundRequest, bool>(ApiEndpoints.Refunds(idToRefund), refundRequest).Result)
            {
                Resto.Front.Api.PluginContext.Log.Info($"Order #{order.Number}[{order.Id} successfully returned and sent to the SELNOREN server.");
                // The id is recorded only on success, so a failed refund can be attempted again by
                // a later event.
                _refundedOrdersIds.Add(idToRefund);
            }
            else
            {
                _logger.Error($"Error during CancelPayment for Order #{order.Number}[{order.Id}]. Source: {source}");
            }
        }

        /// <summary>
        /// The source name passed here is what selects the zero-amount close branch in
        /// CancelPayment.
        /// </summary>
        public void OrderDeleted((Resto.Front.Api.Data.Orders.IOrder order, IUser user, IViewManager viewManager) tuple)
        {
            try
            {
                CancelPayment(tuple.order, nameof(OrderDeleted));
            }
            catch (Exception ex)
            {
                _logger.Error($"{ex}");
            }
        }
    }
}
