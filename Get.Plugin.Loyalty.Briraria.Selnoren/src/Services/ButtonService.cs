/*
 * Gives the plugin two menu actions. The first is a manual runner that calls one chosen loyalty
 * external operation against a chosen open order and logs the serialized reply. The second is a
 * settings editor that fills selection options for configuration parameters before opening the
 * editor view. Both methods use the view manager from the tuple for their popups and dialogs, and
 * both catch exceptions and write them to the injected logger instead of throwing them to the
 * caller. The receipt printer in the tuple is not used here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Models.Loyalty;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Plugin.Loyalty.Briraria.Selnoren.Configuration;
using Get.Plugin.Loyalty.Briraria.Selnoren.Core;
using Get.Plugin.Loyalty.Briraria.Selnoren.Interfaces;
using Get.Plugin.Loyalty.Briraria.Selnoren.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Services;

public class ButtonService : IButtonService
{
    private readonly ILog _logger;

    public ButtonService(ILog logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Works as a two-step chooser: first the operation name, then the order. Each chosen index is
    /// used directly in its list. Each branch below builds a request from fixed values plus the
    /// order id, calls the processor, and appends the JSON of its reply to the operation name.
    /// </summary>
    public void RunOperationForManualTest((IViewManager viewManager, IReceiptPrinter receiptPrinter) tuple, ILoyaltyExternalOperationsProcessor externalOperations)
    {
        try
        {
            // The entries come from nameof, so the strings compared in the branches below are
            // exactly the interface member names, and renaming a member keeps both sides in step.
            List<string> operations = new List<string>
            {
                nameof(ILoyaltyExternalOperationsProcessor.InitializeExternalPluginOperation),
                nameof(ILoyaltyExternalOperationsProcessor.CheckGuestOperation),
                nameof(ILoyaltyExternalOperationsProcessor.IdentifyGuestOperation),
                nameof(ILoyaltyExternalOperationsProcessor.CheckoutGuestOperation),
                nameof(ILoyaltyExternalOperationsProcessor.HoldAuthOperation),
                nameof(ILoyaltyExternalOperationsProcessor.HoldPaymentOperation),
                nameof(ILoyaltyExternalOperationsProcessor.ApplyDiscountsAndGiftedProductsOperation),
                nameof(ILoyaltyExternalOperationsProcessor.CancelPaymentOperation)
            };

            // A return of -1 means no operation was chosen, and the method exits before asking for
            // an order.
            int operationIndex = tuple.viewManager.ShowChooserPopup("External Operations", operations, -1);
            if (operationIndex == -1)
            {
                return;
            }

            // Orders are sorted by Number so the popup lists them in that order and the chosen
            // index maps back to the same element of this list.
            List<IOrder> orders = PluginContext.Operations.GetOrders(false, false).OrderBy(o => o.Number).ToList();
            int index = tuple.viewManager.ShowChooserPopup("Выберите заказ", orders.Select(o => o.Number.ToString()).ToList());
            // A -1 here likewise ends the method without calling any operation.
            if (index == -1)
            {
                return;
            }

            IOrder requestOrder = orders[index];
            // The phone and the empty strings used below are fixed inputs for the guest and hold
            // requests; only the order id, the bonus amount and the new GUIDs change from run to
            // run.
            string phone = "70000000000";
            string response = string.Empty;

            if (operations[operationIndex].Equals(nameof(ILoyaltyExternalOperationsProcessor.InitializeExternalPluginOperation)))
            {
                // The reply is serialized with Json.NET and placed directly after the operation
                // name, so the logged text is the name immediately followed by the JSON object.
                response = $"{nameof(ILoyaltyExternalOperationsProcessor.InitializeExternalPluginOperation)}{JsonConvert.SerializeObject(externalOperations.InitializeExternalPluginOperation(new InitializeExternalPluginRequest(new Version("0.31.0"), new Version("0.30.0"), "KioskPlugin", Guid.NewGuid())))}";
            }
            else if (operations[operationIndex].Equals(nameof(ILoyaltyExternalOperationsProcessor.CheckGuestOperation)))
            {
                response = $"{nameof(ILoyaltyExternalOperationsProcessor.CheckGuestOperation)}{JsonConvert.SerializeObject(externalOperations.CheckGuestOperation(new LoyaltyCheckGuestRequest(IdentifierType.Phone, phone, requestOrder.Id)))}";
            }
            else if (operations[operationIndex].Equals(nameof(ILoyaltyExternalOperationsProcessor.IdentifyGuestOperation)))
            {
                response = $"{nameof(ILoyaltyExternalOperationsProcessor.IdentifyGuestOperation)}{JsonConvert.SerializeObject(externalOperations.IdentifyGuestOperation(new LoyaltyIdentifyGuestRequest(phone, IdentifierType.Phone, requestOrder.Id)))}";
            }
            else if (operations[operationIndex].Equals(nameof(ILoyaltyExternalOperationsProcessor.CheckoutGuestOperation)))
            {
                response = $"{nameof(ILoyaltyExternalOperationsProcessor.CheckoutGuestOperation)}{JsonConvert.SerializeObject(externalOperations.CheckoutGuestOperation(new LoyaltyCheckOutRequest(requestOrder.Id)))}";
            }
            else if (operations[operationIndex].Equals(nameof(ILoyaltyExternalOperationsProcessor.HoldAuthOperation)))
            {
                response = $"{nameof(ILoyaltyExternalOperationsProcessor.HoldAuthOperation)}{JsonConvert.SerializeObject(externalOperations.HoldAuthOperation(new LoyaltyHoldAuthRequest("", "", "", requestOrder.Id)))}";
            }
            else if (operations[operationIndex].Equals(nameof(ILoyaltyExternalOperationsProcessor.HoldPaymentOperation)))
            {
                // The decimal dialog caps input at the order's ResultSum, so the entered bonus
                // amount cannot exceed the order total; barcode, card and phone input are switched
                // off.
                ExtendedInputDialogSettings extendedInputDialogSettings = new ExtendedInputDialogSettings
                {
                    NumericInputMode = NumericInputMode.Decimal,
                    MaxDecimalValue = requestOrder.ResultSum,
                    EnableBarcode = false,
                    EnableCardSlider = false,
                    EnablePhone = false
                };
                var showExtendedInputDialogResult = tuple.viewManager.ShowExtendedInputDialog("Списание бонусов", "Бонусы", extendedInputDialogSettings);
                // Any result other than a decimal one ends the method without sending a hold
                // request.
                if (showExtendedInputDialogResult is not DecimalInputDialogResult decimalInputDialogResult)
                {
                    return;
                }

                // The entered amount is multiplied by 100 and cast to int, which drops any
                // remaining fraction: 12.34 becomes 1234, and 12.345 also becomes 1234.
                int pointsOff = (int)(decimalInputDialogResult.Decimal * 100);
                response = $"{nameof(ILoyaltyExternalOperationsProcessor.HoldPaymentOperation)}{JsonConvert.SerializeObject(externalOperations.HoldPaymentOperation(new LoyaltyHoldPaymentRequest("", requestOrder.Id, pointsOff, "", Guid.NewGuid(), "SELNOREN BRIRARIA")))}";
            }
            else if (operations[operationIndex].Equals(nameof(ILoyaltyExternalOperationsProcessor.ApplyDiscountsAndGiftedProductsOperation)))
            {
                response = $"{nameof(ILoyaltyExternalOperationsProcessor.ApplyDiscountsAndGiftedProductsOperation)}{JsonConvert.SerializeObject(externalOperations.ApplyDiscountsAndGiftedProductsOperation(new LoyaltyApplyDiscountsAndGiftedProductsRequest(requestOrder.Id, true)))}";
            }
            else if (operations[operationIndex].Equals(nameof(ILoyaltyExternalOperationsProcessor.CancelPaymentOperation)))
            {
                // The cancel request carries the order id and a new GUID as a string, so each run
                // sends a different value.
                response = $"{nameof(ILoyaltyExternalOperationsProcessor.CancelPaymentOperation)}{JsonConvert.SerializeObject(externalOperations.CancelPaymentOperation(new LoyaltyCancelPaymentRequest(requestOrder.Id, Guid.NewGuid().ToString())))}";
            }

            // If the chosen name matched no branch, response is still empty and only the prefix is
            // logged; with the list above, every index matches one branch.
            _logger.Info("Response " + response);
        }
        catch (Exception e)
        {
            // Exceptions from any popup or operation call are logged in full through their string
            // form and are not rethrown.
            _logger.Error($"{e}");
        }
    }

    /// <summary>
    /// Prepares the options, opens the editor, then reports and resets changes. The order matters
    /// because the editor shows the SelectionOptions set here.
    /// </summary>
    public void ShowPluginSettings((IViewManager viewManager, IReceiptPrinter receiptPrinter) tuple)
    {
        try
        {
            // The resolved service is cast to ConfigService to reach its ConfigManager.
            var configService = (ConfigService)DependencyInjectionContainer.GetService<IConfigService>();
            var parameters = configService.ConfigManager.GetAllParameters<Component.PluginConfigManager.IBaseParameter>();
            // Only parameters whose name equals FullLogParamName, compared exactly, get the
            // boolean chooser; the discount parameter below is matched ignoring case.
            List<Component.PluginConfigManager.IBaseParameter> boolParameters = parameters.Where(x => x.Name.Equals(PluginConfigHelper.FullLogParamName)).ToList();
            var selnorenDiscountParameter = parameters.FirstOrDefault(p => string.Equals(p.Name, PluginConfigHelper.SelnorenDiscountName, StringComparison.InvariantCultureIgnoreCase));
            foreach (Component.PluginConfigManager.IBaseParameter boolParameter in boolParameters)
            {
                boolParameter.SelectionOptions = PluginSettingsHelper.DefaultBooleanChooser;
            }
            // Discount options are rebuilt from the current discount types each time the editor
            // opens, each shown by its name and stored as its Id string.
            selnorenDiscountParameter.SelectionOptions = PluginContext.Operations.GetDiscountTypes().Select(t => new Component.PluginConfigManager.ConfigOption(t.Name, t.Id.ToString())).ToList();
            // Parameters are fetched again for the editor, which opens at 500 by 500.
            configService.ConfigManager.OpenEditorView(configService.ConfigManager.GetAllParameters<Component.PluginConfigManager.IBaseParameter>(), 500, 500);

            // A notification appears only when CheckModifiedParams reports changes.
            // ModifiedParameters is cleared in both cases, so the next opening starts with no
            // recorded changes.
            if (PluginSettingsHelper.CheckModifiedParams())
            {
                PluginContext.Operations.AddNotificationMessage(Resources.SettingsSaved, PluginConfigHelper.PluginName);
            }
            PluginSettingsHelper.ModifiedParameters.Clear();
        }
        catch (Exception e)
        {
            _logger.Error($"{e}");
            // Besides the log entry, the user gets an error popup here, unlike the manual runner,
            // which only logs.
            tuple.viewManager.ShowErrorPopup("Ошибка при настройки конфигурационного файла");
        }
    }
}
