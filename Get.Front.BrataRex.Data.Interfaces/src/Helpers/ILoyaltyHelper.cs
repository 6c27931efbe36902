using System.Collections.Generic;
using Get.Front.BrataRex.Data.Dto.Core;
using Get.Front.BrataRex.Data.Dto.HttpRequest;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace Get.Front.BrataRex.Data.Interfaces.Helpers
{
    /// <summary>
    /// Builds and sends the loyalty service's order data.
    /// </summary>
    public interface ILoyaltyHelper
    {
        /// <summary>
        /// The order's lines merged by product number.
        /// </summary>
        List<Item> GetMagOrderItems(IOrder order);

        /// <summary>
        /// Writes the bonus payment off on the service and stores the result in the order's record.
        /// </summary>
        bool TrySendOrder(IOrder order, CustomData customData, IPaymentItem paymentItem);

        /// <summary>
        /// Resends the closed orders not yet sent.
        /// </summary>
        void TrySendAllNotSendedOrders();
    }
}
