using Get.Plugin.SmartScanner.Dtos;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using System.Threading.Tasks;

namespace Get.Plugin.SmartScanner.Interfaces
{
    /// <summary>
    /// Interface for the receipt synchronization service.
    /// </summary>
    public interface IReceiptSyncService
    {
        /// <summary>
        /// Sends an Receipt asynchronously.
        /// </summary>
        /// <returns>The response from the server.</returns>
        Task<BaseResponse> SendReceiptAsync(ChequeTask chequeTask, ICashRegisterInfo device);

        /// <summary>
        /// Sends an FDN receipt asynchronously.
        /// </summary>
        /// <returns>The response from the server.</returns>
        Task<BaseResponse> SendFdnAsync(ChequeTask chequeTask, ICashRegisterInfo device, int saleNumber);
    }
}
