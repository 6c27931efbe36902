/*
 * Adds the plugin's two buttons, one in the plugins menu and one on the order edit screen, and
 * routes each press to a chooser of operations. The plugins-menu button offers plugin settings or
 * a resend of unsent orders. The order button offers a guest menu that depends on whether custom
 * data is stored for the order. Operations are delegated to helpers obtained from ServiceFactory.
 * Each entry point catches exceptions, logs them and shows an error popup.
 */
using Get.Component.PluginConfigManager;
using Get.Front.BrataRex.Data.Dto.Core;
using Get.Front.BrataRex.Data.Interfaces.Helpers;
using Get.Front.BrataRex.Data.Interfaces.Services;
using Get.Front.BrataRex.Extensions;
using Get.Front.BrataRex.Helpers;
using Get.Front.BrataRex.Localization;
using Get.Front.BrataRex.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;

namespace Get.Front.BrataRex.Core
{
    internal class ButtonOperations : IDisposable
    {
        /// <summary>
        /// Holds both button registrations, so Dispose releases them together.
        /// </summary>
        private readonly CompositeDisposable _subscriptions;
        private readonly IConfigService _configService;
        private readonly ILoyaltyHelper _loyaltyHelper;
        private readonly ICustomDataService _customDataService;
        private readonly IDialogHelper _dialogHelper;
        private readonly IOrderHelper _orderHelper;
        private readonly ILoggerService _log;

        public ButtonOperations()
        {
            _log = ServiceFactory.GetService<ILoggerService>();
            _configService = ServiceFactory.GetService<IConfigService>();
            _loyaltyHelper = ServiceFactory.GetService<ILoyaltyHelper>();
            _customDataService = ServiceFactory.GetService<ICustomDataService>();
            _dialogHelper = ServiceFactory.GetService<IDialogHelper>();
            _orderHelper = ServiceFactory.GetService<IOrderHelper>();

            // Services are resolved before the buttons are added, so the handlers can already use
            // them once a press arrives.
            _subscriptions = new CompositeDisposable
            {
                PluginContext.Operations.AddButtonToPluginsMenu(CoreData.LoyaltyServiceName, BasePluginOperations),
                PluginContext.Operations.AddButtonToOrderEditScreen(CoreData.LoyaltyServiceName, OrderGuestOperations)
            };
        }

        #region BasePluginOperations
        /// <summary>
        /// The chooser displays each entry's title and preselects the first entry; the chosen
        /// entry's action then receives the same view manager and printer.
        /// </summary>
        private void BasePluginOperations((IViewManager, IReceiptPrinter) tuple)
        {
            try
            {
                List<(string title, Action<(IViewManager, IReceiptPrinter)> func)> operationsData = new List<(string, Action<(IViewManager, IReceiptPrinter)>)>
                {
                    (UIResources.PluginSettings, ShowPluginSettings),
                    (UIResources.UnloadNotSendedOrders, UnloadNotSendedOrders)
                };

                Action<(IViewManager, IReceiptPrinter)> action = tuple.Item1.ShowChooserPopup(CoreData.LoyaltyServiceName, operationsData,
                    operation => operation.title, operationsData.First()).func;

                // If the chosen entry carries no action, nothing runs.
                action?.Invoke(tuple);
            }
            catch (Exception ex)
            {
                _log.Error(ex, "");
                tuple.Item1.ShowErrorPopup(ex.Message);
            }
        }
        private void ShowPluginSettings((IViewManager, IReceiptPrinter) tuple)
        {
            try
            {
                // Casts to the concrete ConfigService to reach its ConfigManager, so any other
                // IConfigService implementation throws here and falls into the generic settings
                // error below.
                ConfigService service = (ConfigService)_configService;
                // Name matching is exact and case-sensitive, and every parameter named FullLog is
                // affected, not just the first.
                List<IBaseParameter> parameters = service.ConfigManager.GetAllParameters<IBaseParameter>()
                    .Where(x => x.Name.Equals(CoreData.FullLogParamName)).ToList();

                foreach (IBaseParameter parameter in parameters)
                {
                    // FullLog parameters get the boolean chooser options before the editor opens,
                    // which lists every parameter.
                    parameter.SelectionOptions = SettingsHelper.DefaultChooserForBoolean;
                }

                service.ConfigManager.OpenEditorView(service.ConfigManager.GetAllParameters<IBaseParameter>());
            }
            catch (Exception ex)
            {
                _log.Error($"{ex}");
                tuple.Item1.ShowErrorPopup(UIResources.ErrorOpenOrEditPluginSettings);
            }
        }
        #endregion

        #region OrderGuestOperations
        public void OrderGuestOperations((IOrder, IOperationService, IViewManager) tuple)
        {
            try
            {
                Dictionary<string, Action<(IOrder, IOperationService, IViewManager)>> operationsData;
                // Stored custom data for the order decides the menu: without it only adding a
                // guest is offered; with it, checking the balance and removing the guest are
                // offered.
                if (!_customDataService.TryGet(tuple.Item1.Id, out CustomData customData))
                {
                    // If two resource strings were equal, this initializer would throw on the
                    // duplicate key, and the catch below would report it.
                    operationsData = new Dictionary<string, Action<(IOrder, IOperationService, IViewManager)>>
                    {
                        { UIResources.AddGuest, AddGuest }
                    };
                }
                else
                {
                    operationsData = new Dictionary<string, Action<(IOrder, IOperationService, IViewManager)>>
                    {
                        { UIResources.CheckBalance, CheckBalance },
                        { UIResources.RemoveGuest, RemoveGuest }
                    };
                }

                List<string> operations = operationsData.Keys.ToList();
                // For example, with custom data present, operations is [CheckBalance,
                // RemoveGuest], and index 1 runs RemoveGuest.
                int index = tuple.Item3.ShowChooserPopup(CoreData.LoyaltyServiceName, operations);

                // -1 is treated as no choice and ends the call without running anything.
                if (index == -1)
                {
                    return;
                }

                // The chosen operation runs inside this try, so its exceptions are also logged and
                // shown here.
                operationsData[operations[index]].Invoke(tuple);
            }
            catch (Exception ex)
            {
                _log.Error(ex, "");
                tuple.Item3.ShowErrorPopup(ex.Message);
            }
        }
        public void AddGuest((IOrder, IOperationService, IViewManager) tuple)
        {
            // Stops when the search dialog yields no client; the result of TryAddGuest is ignored.
            if (!_dialogHelper.TrySearchClient(tuple, out Data.Dto.HttpResponse.GetLoyaltyResponse client))
            {
                return;
            }

            _orderHelper.TryAddGuest(tuple, client);
        }
        private void UnloadNotSendedOrders((IViewManager, IReceiptPrinter) tuple)
        {
            // The view manager and printer passed in are not used.
            _loyaltyHelper.TrySendAllNotSendedOrders();
        }
        public void CheckBalance((IOrder, IOperationService, IViewManager) tuple)
        {
            _dialogHelper.ShowBalance(tuple);
        }
        public void RemoveGuest((IOrder, IOperationService, IViewManager) tuple)
        {
            _orderHelper.RemoveGuest(tuple);
        }
        #endregion

        #region Dispose
        public void Dispose()
        {
            // Releasing the subscriptions releases both button registrations made in the
            // constructor.
            _subscriptions?.Dispose();
        }
        #endregion
    }
}
