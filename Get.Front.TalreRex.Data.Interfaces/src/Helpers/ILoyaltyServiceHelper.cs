/*
 * Both refunds work from the order's stored CustomData; points and wallet are refunded by separate
 * calls, each told whether to remove the guest.
 */
using Get.Front.TalreRex.Data.Dto.Core;
using Resto.Front.Api.Data.Orders;

namespace Get.Front.TalreRex.Data.Interfaces.Helpers
{
    /// <summary>
    ///     Возвраты по сохраненным запросам списания.
    /// </summary>
    public interface ILoyaltyServiceHelper
    {
        void RefundBonuses(IOrder order, CustomData customData, bool removeGuest);

        void RefundWallet(IOrder order, CustomData customData, bool removeGuest);
    }
}
