using System;
using System.Collections.Generic;
using Get.Front.TalreRex.Data.Dto.Core;

namespace Get.Front.TalreRex.Data.Interfaces.Services
{
    /// <summary>
    ///     Сервис по работе с данными плагина, сохраненными для заказа.
    /// </summary>
    public interface ICustomDataService
    {
        void AddOrUpdate(CustomData customData);

        bool TryAdd(CustomData customData);

        bool TryGet(Guid id, out CustomData customData);

        void Remove(Guid id);

        void Clear();

        List<CustomData> GetAll();
    }
}
