/*
 * Declares how a loyalty guest is tied to an order: attaching the front client and search results,
 * removing guests or clients, reading the stored CustomData, and refreshing balances.
 */
using Get.Front.TalreRex.Data.Dto.Core;
using Get.Front.TalreRex.Data.Dto.HttpResponses;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Get.Front.TalreRex.Data.Interfaces.Helpers
{
    /// <summary>
    ///     Гость заказа: добавление, удаление, поиск данных и обновление баланса.
    /// </summary>
    public interface IOrderHelper
    {
        bool RemoveClientsFromOrder((IOrder order, IOperationService operationService, IViewManager viewManager) tuple);

        void RemoveGuest((IOrder order, IOperationService operationService, IViewManager viewManager) tuple);

        /// <summary>
        /// Besides the order context, this takes the front client and the response pair that
        /// IDialogHelper.TrySearchClient returns on success.
        /// </summary>
        bool TryAddGuest(
            (IOrder order, IOperationService operationService, IViewManager viewManager, IClient client) tuple,
            (GetCustomerResponse guestResponse, GetCustomerByMemberShipNumberResponse customerInfo) guestData);

        bool TryGetLoyaltyClientFromOrder(IOrder order, out CustomData customData);

        /// <summary>
        /// DialogHelper.ShowBalance reads customData.Customer only when this returns true and shows
        /// nothing otherwise.
        /// </summary>
        bool UpdateBonusBalance(
            (IOrder order, IOperationService operationService, IViewManager viewManager) tuple,
            out CustomData customData);
    }
}
