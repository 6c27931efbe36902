/*
 * Starts the plugin's services in a fixed order: first the menu sync timer, then registration of
 * the cheque task processor with the front, then a product tag check that also logs every tag's ID
 * and value.
 */
using Get.Plugin.SmartScanner.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Devices;

namespace Get.Plugin.SmartScanner.Services
{
    public class PluginServicesInitializer : IPluginServicesInitializer
    {
        private readonly IMenuSyncService _menuSyncService;
        private readonly IChequeTaskProcessor _chequeTaskProcessor;
        private readonly IConfigService _configService;

        public PluginServicesInitializer(
            IButtonService buttonService,
            IMenuSyncService menuSyncService,
            IChequeTaskProcessor chequeTaskProcessor,
            IConfigService configService)
        {
            _menuSyncService = menuSyncService;
            _chequeTaskProcessor = chequeTaskProcessor;
            _configService = configService;
        }

        public void Start()
        {
            // The shown StartAsync returns a completed task, so it is called without awaiting.
            _menuSyncService.StartAsync();
            PluginContext.Operations.RegisterChequeTaskProcessor(_chequeTaskProcessor);
            _menuSyncService.ValidateRequiredTagIds(true);
        }

    }
}
