/*
 * Posts receipt data to the plugin API. SendReceiptAsync sends a close-order request built from
 * the cheque task and register, and SendFdnAsync sends the fiscal sale number. Both catch any
 * exception, log it and return a BaseResponse whose Error holds the message, so callers such as
 * ChequeTaskProcessor see failures only through the response.
 */
using Get.Plugin.SmartScanner.Dtos;
using Get.Plugin.SmartScanner.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using System;
using System.Threading.Tasks;

namespace Get.Plugin.SmartScanner.Services
{
    public class ReceiptSyncService : IReceiptSyncService
    {
        private readonly IApiClient _apiClient;
        private readonly ILog _log;

        public ReceiptSyncService(IApiClient apiClient, ILog log)
        {
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            _log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public async Task<BaseResponse> SendReceiptAsync(ChequeTask chequeTask, ICashRegisterInfo device)
        {
            try
            {
                var request = new CloseOrderRequest(chequeTask, device);
                return await _apiClient.PostAsync<CloseOrderRequest, BaseResponse>(Core.ApiEndpoints.CloseOrderEndpoint, request);

            }
            catch (Exception ex)
            {
                _log.Error("Got exception in SendReceiptAsync", ex);
                return new BaseResponse { Error = ex.Message };
            }
        }
        /// <summary>
        /// saleNumber is the number taken from the register's result after printing. It goes into
        /// the FdnRequest together with the same task and device.
        /// </summary>
        public async Task<BaseResponse> SendFdnAsync(ChequeTask chequeTask, ICashRegisterInfo device, int saleNumber)
        {
            try
            {
                var request = new Dtos.FdnRequest(chequeTask, device, saleNumber);
                return await _apiClient.PostAsync<Dtos.FdnRequest, BaseResponse>(Core.ApiEndpoints.SendLastChequeEndpoint, request);

            }
            catch (Exception ex)
            {
                _log.Error("Got exception in SendReceiptAsync", ex);
                return new BaseResponse { Error = ex.Message };
            }
        }
    }
}
