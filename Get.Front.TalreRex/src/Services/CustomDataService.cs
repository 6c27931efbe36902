/*
 * Stores each order's plugin data in the front API's custom-data store as a JSON string, under the
 * key CoreData.CustomDataKey plus an underscore and the order id. AddOrUpdate and TryAdd remove
 * any existing entry before writing. TryGet reads and deserializes one entry, and Remove deletes
 * one key. Clear and GetAll scan every stored entry whose key contains the prefix. The full-log
 * setting decides whether writes and removals are logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Get.Front.TalreRex.Core;
using Get.Front.TalreRex.Data.Dto.Core;
using Get.Front.TalreRex.Data.Interfaces.Helpers;
using Get.Front.TalreRex.Data.Interfaces.Services;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace Get.Front.TalreRex.Services
{
    /// <summary>
    ///     Класс сервиса по работе с CustomData.
    /// </summary>
    internal class CustomDataService : ICustomDataService
    {
        /// <summary>
        /// Set only in the constructor; the helper's FullLog value is read at each call rather than
        /// cached here.
        /// </summary>
        private ILoggerService      _log;
        private ISettingsHelper  _settingsHelper;

        public CustomDataService(
            ILoggerService log,
            ISettingsHelper settingsHelper)
        {
            _log            = log;
            _settingsHelper = settingsHelper;
        }

        /// <summary>
        ///     Сохранить или обновить данные плагина для заданного заказа.
        /// </summary>
        /// <param name="customData">Данные для сохранения.</param>
        public void AddOrUpdate(CustomData customData)
        {
            // A null argument is ignored without logging or error.
            if (customData is null)
            {
                return;
            }

            // TryGet and Remove build the same key from a Guid, so OrderId must render as the same
            // text as that Guid for the entries to match.
            var key = CoreData.CustomDataKey + $"_{customData.OrderId}";
            // The ?? string.Empty makes a missing entry count as empty, so removal happens only
            // when a non-empty value is already stored.
            if (!string.IsNullOrEmpty(PluginContext.Operations.TryGetCustomData(key) ?? string.Empty))
            {
                PluginContext.Operations.TryRemoveCustomData(key);
            }

            // Compact JSON is stored; the indented form below is produced only for the log.
            PluginContext.Operations.AddOrUpdateCustomData(key, JsonConvert.SerializeObject(customData));
            if (_settingsHelper.FullLog)
            {
                _log.Info(
                          $"Order {customData.OrderNumber} (id: {customData.OrderId})." +
                          $" CustomData has been successfully added. Current customData:" +
                          $"\n{JsonConvert.SerializeObject(customData, Formatting.Indented)}");
            }
        }

        /// <summary>
        ///     Добавить данные, получить подтверждение операции.
        /// </summary>
        /// <param name="customData">Данные о заказе.</param>
        /// <returns>
        ///     <c>true</c>, если сохранение прошло успешно.
        /// </returns>
        public bool TryAdd(CustomData customData)
        {
            // Null returns false without touching the store.
            if (customData is null)
            {
                return false;
            }

            var key = CoreData.CustomDataKey + $"_{customData.OrderId}";
            if (!string.IsNullOrEmpty(PluginContext.Operations.TryGetCustomData(key) ?? string.Empty))
            {
                PluginContext.Operations.TryRemoveCustomData(key);
            }

            var customDataStr = JsonConvert.SerializeObject(customData);
            PluginContext.Operations.AddOrUpdateCustomData(key, customDataStr);

            if (_settingsHelper.FullLog)
            {
                _log.Info(
                          $"Order {customData.OrderNumber} (id: {customData.OrderId})." +
                          $" CustomData has been successfully added. Current customData:" +
                          $"\n{JsonConvert.SerializeObject(customData, Formatting.Indented)}");
            }

            // Success is judged by reading the key back: a non-empty stored value means the write
            // took effect.
            return !string.IsNullOrEmpty(PluginContext.Operations.TryGetCustomData(key));
        }

        /// <summary>
        ///     Получить данные плагина о заказе по заданному ключу.
        /// </summary>
        /// <param name="id">Id заказа.</param>
        /// <param name="customData">Полученные данные.</param>
        /// <returns>
        ///     <c>true</c>, если данные успешно получены.
        /// </returns>
        public bool TryGet(
            Guid       id,
            out CustomData customData)
        {
            var key     = CoreData.CustomDataKey + $"_{id}";
            var customDataStr = PluginContext.Operations.TryGetCustomData(key);
            // A missing or empty value gives null; a stored JSON null literal also deserializes to
            // null, so both cases return false.
            customData = !string.IsNullOrEmpty(customDataStr)
                             ? JsonConvert.DeserializeObject<CustomData>(customDataStr)
                             : null;

            return customData is not null;
        }

        /// <summary>
        ///     Удлить данные плагина по заданному ключу.
        /// </summary>
        /// <param name="id">Id заказа.</param>
        public void Remove(Guid id)
        {
            var key = CoreData.CustomDataKey + $"_{id}";
            // Removal is attempted without first checking whether the key exists.
            PluginContext.Operations.TryRemoveCustomData(key);
            
            if (_settingsHelper.FullLog)
            {
                _log.Info($"Order with id {id} remove from DB.");
            }
        }

        /// <summary>
        ///     Очистить все данные плагина.
        /// </summary>
        public void Clear()
        {
            var dict = PluginContext.Operations.GetAllCustomData();
            // Uses Contains rather than a prefix match, so any key that has the prefix text
            // anywhere in it is removed.
            foreach (var data in dict.Where(d => d.Key.Contains(CoreData.CustomDataKey)))
            {
                PluginContext.Operations.TryRemoveCustomData(data.Key);
            }
        }

        /// <summary>
        ///     Получить список всех сохраненных заказов.
        /// </summary>
        /// <returns>Список заказов.</returns>
        public List<CustomData> GetAll()
        {
            var list = new List<CustomData>();
            var dict = PluginContext.Operations.GetAllCustomData();
            foreach (var data in dict.Where(d => d.Key.Contains(CoreData.CustomDataKey)))
            {
                // Each matching value is deserialized in turn; a value that is not valid JSON
                // makes JsonConvert throw, and GetAll then returns no list at all.
                list.Add(JsonConvert.DeserializeObject<CustomData>(data.Value));
            }

            return list;
        }
    }
}
