/*
 * Declares the cashier dialogs of the loyalty plugin. In the DialogHelper shown here, NeedAddGuest
 * is an OK/Cancel popup, TrySearchClient fills its pair only when a member was both found and
 * read, and ShowBalance refreshes the balances before showing them.
 */
using Get.Front.TalreRex.Data.Dto.HttpResponses;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Get.Front.TalreRex.Data.Interfaces.Helpers
{
    /// <summary>
    ///     Диалоги с кассиром: добавление гостя, поиск гостя, баланс и сообщения об ошибках.
    /// </summary>
    public interface IDialogHelper
    {
        bool NeedAddGuest((IOrder order, IOperationService operationService, IViewManager viewManager) tuple);

        /// <summary>
        /// The guest response is the chosen search hit; customerInfo holds that member's balances,
        /// read by membership number.
        /// </summary>
        bool TrySearchClient(
            (IOrder order, IOperationService operationService, IViewManager viewManager) tuple,
            out (GetCustomerResponse guestResponse, GetCustomerByMemberShipNumberResponse customerInfo) customer);

        void ShowBalance((IOrder order, IOperationService operationService, IViewManager viewManager) tuple);

        void ShowErrorMessage(string message, IViewManager viewManager = null);
    }
}
