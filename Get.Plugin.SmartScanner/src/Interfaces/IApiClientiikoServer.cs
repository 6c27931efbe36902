using Get.Plugin.SmartScanner.Dtos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Get.Plugin.SmartScanner.Interfaces;

/// <summary>
/// Provides methods for sending synchronization requests to the external server.
/// </summary>
public interface IApiClientiikoServer : IDisposable
{
    #region Methods
    /// <summary>
    /// Updates the HTTP client with the latest settings.
    /// </summary>
    /// <returns>True if the update was successful, otherwise false.</returns>
    bool UpdateHttpClient();

    /// <summary>
    /// Returns the recipe charts for a product; callers match the chart to the product by
    /// AssembledProductId.
    /// </summary>
    Task<List<PreparedChart>> GetAssemblyCharts(Guid productId);

    /// <summary>
    /// Returns the product list from the server.
    /// </summary>
    Task<List<ProductResponse>> GetProductList();
    #endregion
}
