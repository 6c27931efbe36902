/*
 * Periodically posts a menu update request to the plugin API on a timer whose period comes from
 * PluginSettingsHelper.MenuExportTimeoutMinutes. StartAsync or UpdateSendProductInfoTimer creates
 * the timer with zero due time, so the first upload starts at once. UpdateSendProductInfoTimer
 * later pauses or reschedules the timer when the setting changes. A semaphore lets only one upload
 * run at a time, and each outcome is shown as a notification or error message. The service also
 * checks that the configured alcohol, cocktail and portion tag IDs exist among the front's product
 * tags.
 */
using Get.Plugin.SmartScanner.Dtos;
using Get.Plugin.SmartScanner.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Get.Plugin.SmartScanner.Services
{
    public class MenuSyncService : IMenuSyncService, IDisposable
    {
        private readonly IApiClient _apiClient;
        private readonly ILog _log;
        /// <summary>
        /// The timer and interval are static and shared by every instance, while each instance has
        /// its own semaphore.
        /// </summary>
        private static Timer _timer;
        /// <summary>
        /// Single slot: at most one upload per instance holds it at a time.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        private static TimeSpan _syncInterval;
        private readonly IApiClientiikoServer _apiClientiikoServer;

        public MenuSyncService(IApiClient apiClient, ILog log, IApiClientiikoServer apiClientiikoServer)
        {
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _apiClientiikoServer = apiClientiikoServer ?? throw new ArgumentNullException(nameof(apiClientiikoServer));
        }

        public Task StartAsync()
        {
            // A zero or negative setting leaves the timer uncreated; UpdateSendProductInfoTimer
            // can create it later.
            if (Helpers.PluginSettingsHelper.MenuExportTimeoutMinutes <= 0)
            {
                _log.Info("Menu sync service not started because MenuExportTimeoutMinutes <= 0");
                return Task.CompletedTask;
            }
            _syncInterval = TimeSpan.FromMinutes(Helpers.PluginSettingsHelper.MenuExportTimeoutMinutes);
            // The callback is an async lambda on a threading timer, so it returns at its first
            // await and ticks can overlap. SendMenuItemsAsync drops any tick that arrives while an
            // upload holds the semaphore.
            _timer = new Timer(
                async _ => await SendMenuItemsAsync(),
                null,
                TimeSpan.Zero,
                _syncInterval);

            _log.Info($"Menu sync service started. Sync interval: {_syncInterval.TotalMinutes} minutes");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns true only if all three configured tag IDs are found; &amp;&amp; stops at the
        /// first one that is missing. Each ValidateTag call fetches the tags again.
        /// </summary>
        public bool ValidateRequiredTagIds(bool logTags = false)
        {
            var productTags = PluginContext.Operations.GetProductTags();
            if (logTags)
            {
                var messages = string.Join(Environment.NewLine, productTags.Select(t => $"{t.Id} : {t.Value}"));
                _log.Info("Product Tags: \n" + messages);
            }
            if (productTags == null)
                return false;
            return ValidateTag(Helpers.PluginSettingsHelper.AlcoholTagId)
                && ValidateTag(Helpers.PluginSettingsHelper.CocktailTagId)
                && ValidateTag(Helpers.PluginSettingsHelper.PortionAlcoholTagId);

        }
        
        public bool ValidateTag(Guid tagId)
        {
            var productTags = PluginContext.Operations.GetProductTags();
            if (productTags == null)
                return false;
             
            return productTags.Any(t => t.Id == tagId);
        }

        /// <summary>
        /// Handles three cases. With no timer yet, it creates one only if the interval is positive.
        /// With an existing timer and a non-positive interval, it pauses the timer with
        /// Timeout.Infinite rather than disposing it. Otherwise it reschedules with zero due time:
        /// a setting of 15 fires an upload now and then every 15 minutes.
        /// </summary>
        public void UpdateSendProductInfoTimer()
        {
            if (_timer == null)
            {
                if (Helpers.PluginSettingsHelper.MenuExportTimeoutMinutes > 0)
                {
                    _syncInterval = TimeSpan.FromMinutes(Helpers.PluginSettingsHelper.MenuExportTimeoutMinutes);
                    _timer = new Timer(
                     async _ => await SendMenuItemsAsync(),
                     null,
                     TimeSpan.Zero,
                     _syncInterval);
                    _log.Info($"Menu sync service started. Sync interval: {_syncInterval.TotalMinutes} minutes");
                }
                
                return;
            }


            if (Helpers.PluginSettingsHelper.MenuExportTimeoutMinutes <= 0)
            {
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
                _log.Info("Menu sync service not started because MenuExportTimeoutMinutes <= 0");
                return;
            }
            _syncInterval = TimeSpan.FromMinutes(Helpers.PluginSettingsHelper.MenuExportTimeoutMinutes);
            _timer?.Change(TimeSpan.Zero, _syncInterval);
            _log.Info($"Menu sync service started. Sync interval: {_syncInterval.TotalMinutes} minutes");
        }

        public async Task SendMenuItemsAsync()
        {
            // Checked before the semaphore is taken, so an invalid config returns without needing
            // a release.
            if (!Helpers.PluginSettingsHelper.CheckConfigValid(true))
                return;

            // A zero timeout makes WaitAsync return false at once when another upload holds the
            // slot, so the tick is skipped rather than queued.
            if (!await _semaphore.WaitAsync(TimeSpan.Zero))
            {
                _log.Info("Skipping menu sync - previous operation is still in progress...");
                return;
            }

            try
            {
                var menuItems = new MenuItemsRequest();

                var response = await _apiClient.PostAsync<MenuItemsRequest, BaseResponse>(Core.ApiEndpoints.MenuUpdateEndpoint, menuItems);

                if (response.Success)
                {
                    _log.Info("Menu sync completed successfully");
                    PluginContext.Operations.AddNotificationMessage("Выгрузка номенклатуры успешно завершена!", SmartScannerPlugin.PluginName);
                    return;
                }

                if (!string.IsNullOrEmpty(response.Error))
                {
                    _log.Info($"Error uploading menu:\n{response.Error}");
                    PluginContext.Operations.AddErrorMessage(response.Error, SmartScannerPlugin.PluginName);
                    return;
                }

                _log.Info("Unexpected error when unloading menu");
                PluginContext.Operations.AddErrorMessage("Непредвиденная ошибка при выгрузке меню", SmartScannerPlugin.PluginName);
            }
            catch (OverflowException ex)
            {
                _log.Error("Got exception in SendMenuItemsAsync. " + ex.Message + "\n" + ex.StackTrace);
                PluginContext.Operations.AddErrorMessage(ex.Message, SmartScannerPlugin.PluginName);
            }
            catch (Exception ex)
            {
                _log.Error("Got exception in SendMenuItemsAsync", ex);
                PluginContext.Operations.AddErrorMessage("Ошибка при выгрузке номенклатуры, подробности в лог файле плагина!", SmartScannerPlugin.PluginName);
            }
            finally
            {
                // Runs on every path after the slot was taken, including the early returns on
                // success or error.
                _semaphore.Release();
            }
        }

        /// <summary>
        /// _timer is static, so disposing it stops the timer for every instance that shares it.
        /// </summary>
        public void Dispose()
        {
            _timer?.Dispose();
            _semaphore.Dispose();
        }
    }
}
