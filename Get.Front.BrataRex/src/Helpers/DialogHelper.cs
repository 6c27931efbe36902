/*
 * Wraps the front-end dialogs used for loyalty work: showing a guest's stored bonus balance,
 * reporting errors, and finding a loyalty client from a scanned or swiped card. TrySearchClient
 * drives the lookup: it opens the card dialog, checks that Track2 holds a phone number in the
 * accepted form, and asks the loyalty service for the client by that number. Balances come from
 * the per-order custom data store, keyed by order id, not from the service.
 */
using System;
using System.Text.RegularExpressions;

using Get.Front.BrataRex.Core;
using Get.Front.BrataRex.Data.Dto.Core;
using Get.Front.BrataRex.Data.Dto.HttpRequest;
using Get.Front.BrataRex.Data.Dto.HttpResponse;
using Get.Front.BrataRex.Data.Interfaces.Helpers;
using Get.Front.BrataRex.Data.Interfaces.Services;
using Get.Front.BrataRex.Localization;

using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;

namespace Get.Front.BrataRex.Helpers {
    internal class DialogHelper : IDialogHelper {
        private readonly ILoggerService _log;
        private readonly ILoyaltyService _loyaltyService;
        private readonly ISettingsHelper _settingsHelper;
        private readonly ICustomDataService _customDataService;

        public DialogHelper(
            ILoggerService loggerService,
            ILoyaltyService loyaltyService,
            ISettingsHelper settingsHelper,
            ICustomDataService customDataService) {
            _log = loggerService;
            _loyaltyService = loyaltyService;
            _settingsHelper = settingsHelper;
            _customDataService = customDataService;
        }

        /// <summary>
        /// Reads the balance saved in the order's custom data rather than querying the service.
        /// </summary>
        public void ShowBalance((IOrder Order, IOperationService OperationService, IViewManager VM) tuple) {
            // Orders without stored custom data show nothing and produce no message.
            if (!_customDataService.TryGet(tuple.Order.Id, out CustomData customData)) {
                return;
            }

            PluginContext.Operations.AddNotificationMessage(
                string.Format(UIResources.CheckBalanceResult, customData.BonusBalance),
                CoreData.InstanceFullName,
                null);
        }

        /// <summary>
        /// With a view manager the message appears as a popup; without one it goes to the front's
        /// error message area under this plugin's name.
        /// </summary>
        public void ShowErrorMessage(string message, IViewManager vm = null) {
            if (vm != null) {
                vm.ShowErrorPopup(message);
            } else {
                PluginContext.Operations.AddErrorMessage(message,
                    CoreData.InstanceFullName,
                    null);
                return;
            }
        }

        /// <summary>
        /// Returns true only when a well-formed card was read and the service returned a client; on
        /// every false path getLoyaltyResponse is null and, except for a cancelled or empty read,
        /// the user has already seen an error popup.
        /// </summary>
        public bool TrySearchClient((IOrder Order, IOperationService OperationService, IViewManager VM) tuple, out GetLoyaltyResponse getLoyaltyResponse) {
            ExtendedInputDialogSettings extendedInputDialogSettings = new ExtendedInputDialogSettings {
                EnableCardSlider = true,
                TabTitleBarcode = UIResources.ScanCard
            };

            // The as cast yields null when the dialog returns any result other than card input,
            // which is then handled like an empty read.
            Resto.Front.Api.Data.View.CardInputDialogResult cardInfo = tuple.VM.ShowExtendedInputDialog(CoreData.LoyaltyServiceName, UIResources.EnterCardNumber, extendedInputDialogSettings) as Resto.Front.Api.Data.View.CardInputDialogResult;
            if (cardInfo == null || string.IsNullOrEmpty(cardInfo.Track2)) {
                getLoyaltyResponse = null;
                return false;
            }

            // The raw track is written to the log only when full logging is on.
            if (_settingsHelper.FullLog) {
                _log.Info($"Scanned card:\"{cardInfo.Track2}\"");
            }

            // The match must start with 8, +7 or 7 and end with '#'; the later length check of 12,
            // without a leading plus, keeps only 11-digit numbers plus '#'. For example
            // "79161234567#" and "+79161234567#" both pass and yield "79161234567".
            Regex reg = new Regex(@"^(8|\+7|7)[0-9]{7,10}\#");
            var match = reg.Match(cardInfo.Track2);
            if (!match.Success || match.Value.TrimStart('+').Length != 12) {
                tuple.VM.ShowErrorPopup(UIResources.IncorrectCardFormat);
                _log.Error("Incorrect loyalty card format.");
                getLoyaltyResponse = null;
                return false;
            }

            GetLoyaltyRequest getLoyaltyRequest = new GetLoyaltyRequest {
                Mobile = match.Value.Replace("#", string.Empty).TrimStart('+'),
            };
            // Only a null response counts as not found; an exception from the service passes
            // straight to the caller.
            getLoyaltyResponse = _loyaltyService.GetLoyalty(getLoyaltyRequest);
            if (getLoyaltyResponse == null) {
                _log.Error($"Guest will not be added to order #{tuple.Order.Number}({tuple.Order.Id}). Could not find guest with card '{cardInfo.Track2}'.");
                tuple.VM.ShowErrorPopup(UIResources.UnableFindOrAddGuest);
                return false;
            }

            return true;
        }
    }
}
