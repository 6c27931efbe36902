/*
 * Builds the body that links an order's cheque to its fiscal document number. Mode is "sale" or
 * "return", as in CloseOrderRequest. ShiftNumber falls back to 0 when the register has no cafe
 * session. Station is filled even for refunds.
 */
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;

namespace Get.Plugin.SmartScanner.Dtos
{
    public class FdnRequest
    {
        public FdnRequest(ChequeTask chequeTask, ICashRegisterInfo device, int saleNumber )
        {

            Guid = chequeTask.OrderId;
            PrintNumber = chequeTask.OrderNumber;
            Mode = chequeTask.IsRefund ? "return" : "sale";
            ShiftNumber = PluginContext.Operations.TryGetCafeSessionByCashRegister(device)?.Number ?? 0;
            FiscalDocumentNumber = saleNumber;   
            Station = new StationDto(device);
        }   
        public Guid Guid { get; set; }
        public int PrintNumber { get; set; }
        public string Mode { get; set; }
        public int FiscalDocumentNumber { get; set; }
        public int ShiftNumber { get; set; }
        public StationDto Station { get; set; }
    }
}
