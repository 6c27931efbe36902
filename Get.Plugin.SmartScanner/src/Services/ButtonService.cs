/*
 * Registers the plugin's two entry points in the front UI and routes them to services. A button on
 * the order edit screen brings the SmartScanner app window forward. A plugins-menu entry opens a
 * chooser for menu upload, settings or the app window. Both registrations are created in the
 * constructor and held in one CompositeDisposable, so they stay active until Dispose removes them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using Get.Plugin.SmartScanner.Core;
using Get.Plugin.SmartScanner.Helpers;
using Get.Plugin.SmartScanner.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Get.Plugin.SmartScanner.Services
{
    public class ButtonService : IButtonService
    {

        private readonly IWindowManagerService _windowManager;
        private readonly ILog _logger;
        private readonly IMenuSyncService _menuSyncService;
        /// <summary>
        /// Holds both button registrations so that one Dispose call unregisters them together.
        /// </summary>
        private readonly CompositeDisposable _subscriptions;

        public ButtonService(IWindowManagerService windowManager, ILog log, IMenuSyncService menuSyncService)
        {
            _windowManager = windowManager;
            _logger = log;
            _menuSyncService = menuSyncService;
            
            // The menu entry label falls back to an empty string when
            // PluginConfigHelper.PluginName is null.
            _subscriptions = new CompositeDisposable
            {
                PluginContext.Operations.AddButtonToOrderEditScreen(SmartScannerPlugin.PluginName, ShowSmartScannerAppCallback),
                PluginContext.Operations.AddButtonToPluginsMenu(PluginConfigHelper.PluginName ?? "", ShowChooserPopup)
            };
        }

        private void ShowChooserPopup((IViewManager viewManager, IReceiptPrinter printer) tuple)
        {
            // Each label is both the text shown in the popup and the key of its action.
            var optionActions = new Dictionary<string, System.Action<(IViewManager, IReceiptPrinter)>>
            {
                { "Выгрузить номенклатуру", ReloadMenuItemsCallback },
                { "Настройки", ShowPluginSettings },
                { "Приложение SmartScanner", ShowSmartScannerWindow }
            };

            var optionNames = optionActions.Keys.ToList();
            // The chosen index is mapped back through optionNames, the same list passed as options
            // here, so the label and the action always match.
            var choice = tuple.viewManager.ShowChooserPopup(
                header: SmartScannerPlugin.PluginName,
                options: optionNames,
                defaultOptionIndex: -1, 
                maximumWidth: ButtonWidth.Auto,
                details: null
            );

            // -1 is treated as no selection, e.g. a closed popup, and nothing runs.
            if (choice == -1)
                return;

            var selectedAction = optionActions[optionNames[choice]];
            selectedAction(tuple);
        }


        /// <summary>
        /// Sets the selection list of the full-log parameter to the boolean chooser, opens the
        /// editor over all parameters, then validates what was changed. The set of modified
        /// parameters is cleared afterwards so the next editing session starts empty.
        /// </summary>
        public void ShowPluginSettings((IViewManager viewManager, IReceiptPrinter printer) tuple)
        {
            // Covers the cast to the concrete ConfigService above as well; any failure is logged
            // and shown to the user as an error popup.
            try
            {
                //кастыль для настройки выборного параметра в конфиг-менеджере
                var configService = (ConfigService)DependencyInjectionContainer.ResolveService<IConfigService>();
                var options = configService.ConfigManager.GetAllParameters<Get.Component.PluginConfigManager.IBaseParameter>()
                    .Where(x => x.Name.Equals(PluginConfigHelper.FullLogParamName)).ToList();
                foreach (var param in options)
                {
                    param.SelectionOptions = PluginSettingsHelper.DefaultChooserForBoolean;
                }
                
                configService.ConfigManager.OpenEditorView(
                    configService.ConfigManager.GetAllParameters<Get.Component.PluginConfigManager.IBaseParameter>()
                );
                
                // The success notice appears only when the modified parameters pass the check.
                bool isConfigValid = PluginSettingsHelper.CheckModifiedParams();
                
                if(isConfigValid)
                    PluginContext.Operations.AddNotificationMessage("Настройки успешно сохранены", PluginConfigHelper.PluginName);
                
                PluginSettingsHelper.ModifiedParameters.Clear();
            }
            catch (System.Exception e)
            {
                _logger.Error($"{e}");
                tuple.viewManager.ShowErrorPopup("Ошибка при настройки конфигурационного файла");
            }
        }

        /// <summary>
        /// As an async void handler, it must catch errors from the menu upload itself, because the
        /// menu caller cannot observe them.
        /// </summary>
        private async void ReloadMenuItemsCallback((IViewManager viewManager, IReceiptPrinter printer) tuple)
        {
            try
            {
                await _menuSyncService.SendMenuItemsAsync();
            }
            catch (System.Exception e)
            {
                _logger.Error("Got exception in ReloadMenuItemsCallback", e);
            }
        }
        
        private void ShowSmartScannerWindow((IViewManager viewManager, IReceiptPrinter printer) tuple)
        {
            try
            {
                _windowManager.RestoreWindowFromTray();
            }
            catch (System.Exception e)
            {
                _logger.Error("Got exception in ShowSmartScannerAppCallback", e);
            }
        }

        private void ShowSmartScannerAppCallback((IOrder order, IOperationService operationService, IViewManager viewManager) tuple)
        {
            // The order and operation service from the order screen are not needed; only the view
            // manager is passed on, with a null printer.
            ShowSmartScannerWindow((tuple.viewManager, null));
        }

        public void Dispose()
        {
            // Removes both buttons from the front UI.
            _subscriptions?.Dispose();
        }
    }
}
