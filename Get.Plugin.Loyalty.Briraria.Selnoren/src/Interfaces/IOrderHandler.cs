/*
 * Declares reactions to order events (closing, returns, deletion) plus payment cancellation. Tuple
 * parameters bundle the values each event supplies, such as the acting user.
 */
using System;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Interfaces
{
    public interface IOrderHandler
    {
        void OnOrderClosed(IOrder order);
        void OnReturnOrder((IOrder modifiedOrder, Guid processedOrderId, IUser user) tuple);
        void OrderDeleted((IOrder order, IUser user, IViewManager viewManager) tuple);
        void CancelPayment(IOrder order, string source);
    }
}
