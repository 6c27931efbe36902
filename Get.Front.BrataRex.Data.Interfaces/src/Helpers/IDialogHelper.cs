using Get.Front.BrataRex.Data.Dto.HttpResponse;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Get.Front.BrataRex.Data.Interfaces.Helpers
{
    /// <summary>
    /// Dialogs and messages shown to the cashier.
    /// </summary>
    public interface IDialogHelper
    {
        void ShowBalance((IOrder Order, IOperationService OperationService, IViewManager VM) tuple);

        /// <summary>
        /// A popup with a view manager, the front's error message area without one.
        /// </summary>
        void ShowErrorMessage(string message, IViewManager vm = null);

        /// <summary>
        /// Reads the guest's card and looks the guest up on the loyalty service.
        /// </summary>
        bool TrySearchClient((IOrder Order, IOperationService OperationService, IViewManager VM) tuple, out GetLoyaltyResponse getLoyaltyResponse);
    }
}
