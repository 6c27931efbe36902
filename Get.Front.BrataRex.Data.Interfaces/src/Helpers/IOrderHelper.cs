using Get.Front.BrataRex.Data.Dto.Core;
using Get.Front.BrataRex.Data.Dto.HttpResponse;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Get.Front.BrataRex.Data.Interfaces.Helpers
{
    /// <summary>
    /// Links a guest's loyalty record to an order.
    /// </summary>
    public interface IOrderHelper
    {
        bool TryAddGuest((IOrder order, IOperationService operationService, IViewManager viewManager) tuple, GetLoyaltyResponse getLoyaltyResponse);

        void RemoveGuest((IOrder order, IOperationService operationService, IViewManager viewManager) tuple);

        /// <summary>
        /// The order's guest record, or its group order's.
        /// </summary>
        bool TryGetTngClientFromOrder(IOrder order, out CustomData customData);

        /// <summary>
        /// Refreshes the guest's balance from the loyalty service.
        /// </summary>
        bool UpdateBonusBalance((IOrder order, IOperationService operationService, IViewManager viewManager) tuple, out CustomData customData);
    }
}
