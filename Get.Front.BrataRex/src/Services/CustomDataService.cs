/*
 * Stores per-order CustomData objects as JSON in the front's custom data storage. Each key is
 * CoreData.CustomDataKey, an underscore and the order id. Add, get and remove work on a single
 * key. Clear and GetAllClosed scan every stored entry whose key contains the prefix. With full
 * logging on, each saved object is also written to the log as indented JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Get.Front.BrataRex.Core;
using Get.Front.BrataRex.Data.Dto.Core;
using Get.Front.BrataRex.Data.Interfaces.Helpers;
using Get.Front.BrataRex.Data.Interfaces.Services;
using Get.Front.BrataRex.Extensions;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace Get.Front.BrataRex.Services
{
    class CustomDataService : ICustomDataService
    {
        private readonly ILoggerService _log;
        private readonly ISettingsHelper _settingsHelper;

        public CustomDataService(ILoggerService loggerService, ISettingsHelper settingsHelper)
        {
            _log = loggerService;
            _settingsHelper = settingsHelper;
        }

        public void AddOrUpdate(CustomData customData)
        {
            if (customData == null)
            {
                return;
            }

            // The Guid is formatted in its default form, so TryGet and Remove can rebuild the same
            // key from the id alone.
            var key = CoreData.CustomDataKey + string.Format("_{0}", customData.OrderId);
            // A null read means no earlier entry, and it is turned into an empty string. An
            // existing entry is removed before the new JSON is written.
            var oldValue = PluginContext.Operations.TryGetCustomData(key) ?? string.Empty;

            if(!string.IsNullOrEmpty(oldValue)) 
            {
                PluginContext.Operations.TryRemoveCustomData(key);
            }

            PluginContext.Operations.AddOrUpdateCustomData(key, JsonConvert.SerializeObject(customData));

            if (_settingsHelper.FullLog)
            {
                _log.Info(string.Format("Order {0} (id: {1}). customData has been successfully added. Current customData:\n{2}", customData.OrderNumber, customData.OrderId, JsonConvert.SerializeObject(customData, Formatting.Indented)));
            }
        }

        public bool TryAdd(CustomData customData)
        {
            if (customData == null)
            {
                return false;
            }

            var key = CoreData.CustomDataKey + string.Format("_{0}", customData.OrderId);
            var oldValue = PluginContext.Operations.TryGetCustomData(key) ?? string.Empty;

            if (!string.IsNullOrEmpty(oldValue))
            {
                PluginContext.Operations.TryRemoveCustomData(key);
            }

            PluginContext.Operations.AddOrUpdateCustomData(key, JsonConvert.SerializeObject(customData));

            if (_settingsHelper.FullLog)
            {
                _log.Info(string.Format("Order {0} (id: {1}). CustomData has been successfully added. Current customData:\n{2}", customData.OrderNumber, customData.OrderId, JsonConvert.SerializeObject(customData, Formatting.Indented)));
            }

            // Success is judged by reading the key back after the write, not by the write call
            // itself.
            return !string.IsNullOrEmpty(PluginContext.Operations.TryGetCustomData(key));
        }

        public bool TryGet(Guid id, out CustomData customData)
        {
            var key = CoreData.CustomDataKey + string.Format("_{0}", id);
            var result = PluginContext.Operations.TryGetCustomData(key);

            // A missing or empty entry gives null and false. Otherwise the stored JSON is
            // deserialized back into CustomData.
            customData = !string.IsNullOrEmpty(result) ? JsonConvert.DeserializeObject<CustomData>(result) : null;

            return customData != null;
        }

        public void Remove(Guid id)
        {
            PluginContext.Operations.TryRemoveCustomData(CoreData.CustomDataKey + string.Format("_{0}", id));

            if (_settingsHelper.FullLog)
            {
                _log.Info(string.Format("Order with id {0} remove from DB.", id));
            }
        }

        public void Clear()
        {
            var values = PluginContext.Operations.GetAllCustomData();

            // The match uses Contains, not StartsWith, so any key that has the prefix anywhere in
            // it is removed.
            foreach (var value in values.Where(d => d.Key.Contains(CoreData.CustomDataKey)))
            {
                PluginContext.Operations.TryRemoveCustomData(value.Key);
            }
        }

        public List<CustomData> GetAllClosed()
        {
            var customDatas = new List<CustomData>();

            var values = PluginContext.Operations.GetAllCustomData();

            foreach (var value in values.Where(d => d.Key.Contains(CoreData.CustomDataKey)))
            {
                // Every matching entry is deserialized. Only those with OrderClosed set are
                // returned, and a store with no matches gives an empty list.
                customDatas.Add(JsonConvert.DeserializeObject<CustomData>(value.Value));
            }

            return customDatas.Where(d => d.OrderClosed)?.ToList() ?? new List<CustomData>();
        }
    }
}
