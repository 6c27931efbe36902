/*
 * Runs the cashier-facing loyalty dialogs. A guest search goes in three steps: an input dialog
 * yields the search text, GetCustomers returns the matches shown in a chooser, and
 * GetCustomerByMemberShipNumber reads the chosen member's balances. Any empty step stops the
 * search and returns false; an empty search result and a failed balance read also log and show an
 * error popup. ShowBalance depends on IOrderHelper.UpdateBonusBalance for fresh data, and
 * ShowErrorMessage falls back to the front's error message area when there is no view manager.
 */
using System;
using System.Linq;
using Get.Front.TalreRex.Core;
using Get.Front.TalreRex.Data.Dto.HttpRequests;
using Get.Front.TalreRex.Data.Dto.HttpResponses;
using Get.Front.TalreRex.Data.Interfaces.Helpers;
using Get.Front.TalreRex.Data.Interfaces.Services;
using Get.Front.BrataRex.Localization;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;

namespace Get.Front.TalreRex.Helpers
{
    /// <summary>
    /// Dialogs with the cashier: whether to add a guest, the guest search, the balance and error
    /// messages.
    /// </summary>
    internal class DialogHelper : IDialogHelper
    {
        private readonly ILoggerService _log;
        private readonly ILoyaltyService _loyaltyService;
        private readonly IClientHelper _clientHelper;
        private readonly IOrderHelper _orderHelper;

        public DialogHelper(ILoggerService log, ILoyaltyService loyaltyService, IClientHelper clientHelper, IOrderHelper orderHelper)
        {
            _log = log;
            _loyaltyService = loyaltyService;
            _clientHelper = clientHelper;
            _orderHelper = orderHelper;
        }

        /// <summary>
        /// Returns true only when the cashier picks the Yes button.
        /// </summary>
        public bool NeedAddGuest((IOrder order, IOperationService operationService, IViewManager viewManager) tuple)
        {
            return tuple.viewManager.ShowOkCancelPopup(UIResources.LoyaltyServiceName, UIResources.AddGuest, UIResources.Yes, UIResources.No);
        }

        /// <summary>
        /// Asks for the search text (typed or scanned), offers the members found in a chooser and
        /// reads the chosen member's balances. A cancelled dialog or chooser returns false quietly.
        /// </summary>
        public bool TrySearchClient((IOrder order, IOperationService operationService, IViewManager viewManager) tuple,
            out (GetCustomerResponse guestResponse, GetCustomerByMemberShipNumberResponse customerInfo) customer)
        {
            // Set first so that every false return leaves the pair as (null, null).
            customer = default;

            var settings = new ExtendedInputDialogSettings
            {
                EnableCardSlider = true,
                TabTitleBarcode = UIResources.ScanCard
            };

            // Only a CardInputDialogResult counts; any other result or a cancel gives null through
            // the cast, and a blank Track2 is also treated as no input.
            var searchText = (tuple.viewManager.ShowExtendedInputDialog(UIResources.LoyaltyServiceName, UIResources.EnterCardNumber, settings) as CardInputDialogResult)?.Track2;
            if (string.IsNullOrWhiteSpace(searchText))
            {
                return false;
            }

            // The trimmed text is sent, while the error log below quotes it untrimmed.
            var customers = _loyaltyService.GetCustomers(new GetCustomersRequest { SearchText = searchText.Trim() });
            if (customers == null || customers.Count == 0)
            {
                _log.Error($"Guest will not be added to order #{tuple.order.Number}({tuple.order.Id}). No guest found for '{searchText}'.");
                tuple.viewManager.ShowErrorPopup(UIResources.UnableFindOrAddGuest);
                return false;
            }

            // The options keep the order of customers, so the chooser's index maps straight back
            // to customers[index].
            var options = customers.Select(_clientHelper.GetCustomerInfoAsStringForChoose).ToList();
            // -1 is passed as the preselected index; a negative result means the cashier closed
            // the chooser, which returns false without logging.
            var index = tuple.viewManager.ShowChooserPopup(UIResources.LoyaltyServiceName, options, -1, ButtonWidth.Double, null);
            if (index < 0)
            {
                return false;
            }

            // The search hit alone is not enough; the balances come from this second call by
            // membership number.
            var customerInfo = _loyaltyService.GetCustomerByMemberShipNumber(new GetCustomerByMemberShipNumberRequest
            {
                MembershipNo = customers[index].MembershipNumber
            });

            if (customerInfo == null)
            {
                _log.Error($"Failed to read the balance of guest {customers[index].MembershipNumber}.");
                tuple.viewManager.ShowErrorPopup(UIResources.CheckBalanceFailed);
                return false;
            }

            customer = (customers[index], customerInfo);
            return true;
        }

        /// <summary>
        /// Refreshes the balances from the service first; nothing is shown when the order has no
        /// guest or the refresh fails (that failure is reported by the refresh itself).
        /// </summary>
        public void ShowBalance((IOrder order, IOperationService operationService, IViewManager viewManager) tuple)
        {
            // No order guest or a failed refresh ends here silently; UpdateBonusBalance reports
            // its own failure.
            if (!_orderHelper.UpdateBonusBalance(tuple, out var customData))
            {
                return;
            }

            // Values go to format positions 0 to 3: reward amount, currency name, points
            // remaining, top-up balance. Math.Round on decimal rounds half to even, so 12.345
            // shows as 12.34 and 12.355 as 12.36.
            tuple.viewManager.ShowOkPopup(
                UIResources.LoyaltyServiceName,
                string.Format(
                    UIResources.BalanceInfo,
                    Math.Round(customData.Customer.LoyaltyRewardAmount, 2),
                    CoreData.CurrencyName,
                    Math.Round(customData.Customer.LoyaltyPointRemaining, 2),
                    Math.Round(customData.Customer.TopupBalance, 2)));
        }

        public void ShowErrorMessage(string message, IViewManager viewManager = null)
        {
            if (viewManager != null)
            {
                viewManager.ShowErrorPopup(message);
                return;
            }

            // Without a popup owner, the message goes to the front's error list under the plugin's
            // full instance name.
            PluginContext.Operations.AddErrorMessage(message, CoreData.InstanceFullName);
        }
    }
}
