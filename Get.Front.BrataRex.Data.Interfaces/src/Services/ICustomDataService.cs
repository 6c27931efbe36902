using System;
using System.Collections.Generic;
using Get.Front.BrataRex.Data.Dto.Core;

namespace Get.Front.BrataRex.Data.Interfaces.Services
{
    /// <summary>
    /// Per-order loyalty records kept in the front's custom data.
    /// </summary>
    public interface ICustomDataService
    {
        void AddOrUpdate(CustomData customData);

        /// <summary>
        /// Writes the record and reports whether it can be read back.
        /// </summary>
        bool TryAdd(CustomData customData);

        bool TryGet(Guid id, out CustomData customData);

        void Remove(Guid id);

        void Clear();

        /// <summary>
        /// Records of closed orders.
        /// </summary>
        List<CustomData> GetAllClosed();
    }
}
