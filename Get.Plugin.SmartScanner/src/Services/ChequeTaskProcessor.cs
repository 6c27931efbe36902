/*
 * Hooks into the cash register's cheque pipeline to report each non-delivery sale to the plugin
 * API in two steps. Before the cheque is printed, it posts the receipt. After printing, it posts
 * the fiscal number the register returned. Each step looks up the order by the task's order ID and
 * returns early for delivery orders, then checks the plugin settings before calling
 * IReceiptSyncService. The calls block on the async service with .Result, so the register
 * operation waits for the HTTP round trip. FFD 1.1 correction tasks go through the same two
 * private methods, since they are accepted where a ChequeTask is expected.
 */
using Get.Plugin.SmartScanner.Dtos;
using Get.Plugin.SmartScanner.Helpers;
using Get.Plugin.SmartScanner.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.UI;
using System;

namespace Get.Plugin.SmartScanner.Services
{
    public class ChequeTaskProcessor : IChequeTaskProcessor
    {
        private readonly ILog _logger;
        /// <summary>
        /// Used by both the before-print path (receipt) and the after-print path (fiscal number).
        /// </summary>
        private readonly IReceiptSyncService _receiptSyncService;


        public ChequeTaskProcessor(
            ILog logger,
            IReceiptSyncService receiptSyncService
            )
        {
            _logger = logger;
            _receiptSyncService = receiptSyncService;
        }

        /// <summary>
        /// The pay-in, pay-out, report and session hooks have empty bodies; only cheque and
        /// correction actions do any work here.
        /// </summary>
        public void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession,
                                IUser cashier, IViewManager viewManager)
        {
        }

        public void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut,
                                 bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
        }

        /// <summary>
        /// Runs before the register prints the cheque. When nothing throws, it returns an empty
        /// result. A failed send surfaces as an exception from SendReceipt, which escapes this hook
        /// to its caller.
        /// </summary>
        public BeforeDoChequeActionResult BeforeDoChequeAction(ChequeTask chequeTask,
                                                    ICashRegisterInfo device,
                                                    CashRegisterChequeExtensions chequeExtensions,
                                                    IViewManager viewManager)
        {
            var order = PluginContext.Operations.GetOrderById(chequeTask.OrderId);
            if (order is IDeliveryOrder)
                return new BeforeDoChequeActionResult();

            SendReceipt(chequeTask, device);
            return new BeforeDoChequeActionResult();
        }


        public void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager)
        {

        }

        public void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {

        }

        public void BeforeOpenSession(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {

        }

        /// <summary>
        /// Runs after printing; the PostResult is where SendFdnDocument looks for the number the
        /// register assigned.
        /// </summary>
        public void AfterDoChequeAction(ChequeTask chequeTask, Resto.Front.Api.Data.Device.Results.PostResult result, ICashRegisterInfo device, IOperationService operationService, IViewManager viewManager)
        {
            var order = PluginContext.Operations.GetOrderById(chequeTask.OrderId);
            if (order is IDeliveryOrder)
                return;

            SendFdnDocument(chequeTask, result, device);
        }

        public void AfterZReport(ICashRegisterInfo device, Resto.Front.Api.Data.Device.Results.PostResult result, IUser authUser, IViewManager viewManager)
        {

        }

        public void AfterXReport(ICashRegisterInfo device, Resto.Front.Api.Data.Device.Results.PostResult result, IViewManager viewManager)
        {

        }

        public void AfterPayIn(ICashRegisterInfo device, decimal sum, Resto.Front.Api.Data.Device.Results.PostResult result, IViewManager viewManager)
        {

        }

        public void AfterPayOut(ICashRegisterInfo device, decimal sum, Resto.Front.Api.Data.Device.Results.PostResult result, IViewManager viewManager)
        {

        }

        public void AfterOpenSession(ICashRegisterInfo device, Resto.Front.Api.Data.Device.Results.PostResult result, IViewManager viewManager)
        {

        }

        public BeforeDoChequeActionResult BeforeDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, ICashRegisterInfo device, IViewManager viewManager)
        {
            var order = PluginContext.Operations.GetOrderById(correctionTask.OrderId);
            if (order is IDeliveryOrder)
                return new BeforeDoChequeActionResult();

            SendReceipt(correctionTask, device);
            return new BeforeDoChequeActionResult();
        }

        /// <summary>
        /// Same delivery-order skip as the cheque hooks. The object inspected for the number is the
        /// register data read with the default credentials; it yields a number only if it is a
        /// CashRegisterResult.
        /// </summary>
        public void AfterDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, Resto.Front.Api.Data.Device.Results.PostResult result, ICashRegisterInfo device, IViewManager viewManager)
        {
            var order = PluginContext.Operations.GetOrderById(correctionTask.OrderId);
            if (order is IDeliveryOrder)
                return;

            var cashRegisterData = PluginContext.Operations.GetCashRegisterData(device, PluginContext.Operations.GetDefaultCredentials());

            SendFdnDocument(correctionTask, cashRegisterData, device);
        }

        /// <summary>
        /// Unlike SendReceipt, this method never throws on failure: errors are only logged and
        /// shown as error messages. Log lines name AfterDoChequeAction for both of its callers.
        /// </summary>
        private void SendFdnDocument(ChequeTask chequeTask, Resto.Front.Api.Data.Device.Results.PostResult result, ICashRegisterInfo device)
        {
            if (!PluginSettingsHelper.CheckConfigValid())
                return;

           int? fiscalSaleNumber = null;
            if (result is Resto.Front.Api.Data.Device.Results.CashRegisterResult cashRegisterResult)
            {
                // The sale number is preferred, and the document number is the fallback. For
                // example, SaleNumber null and DocumentNumber 57 gives 57; if both are null, the
                // value stays null and the missing-number branch below runs.
                var saleNumber = cashRegisterResult.SaleNumber ?? cashRegisterResult.DocumentNumber;
                _logger.Info($"Fiscal receipt number: {(saleNumber.HasValue ? saleNumber.ToString() : "null")}");

                fiscalSaleNumber = saleNumber;
            }

            // A result that is null or not a cash register result has no number either.
            if (!fiscalSaleNumber.HasValue)
            {
                _logger.Info("The fiscal document number is missing or null.");
                PluginContext.Operations.AddErrorMessage("Номер фискального документа отсутствует!", SmartScannerPlugin.PluginName);
                return;
            }
            
            // .Result blocks this thread until the API answers; ReceiptSyncService turns
            // exceptions into a response carrying Error.
            var response = _receiptSyncService.SendFdnAsync(chequeTask, device, fiscalSaleNumber.Value).Result;

            if (response.Success)
            {
                _logger.Info($"Check successfully sent. Order ID {chequeTask.OrderId}");
            }
            else if (!string.IsNullOrEmpty(response.Error))
            {
                _logger.Info($"Got exception in {nameof(AfterDoChequeAction)}: Error sending receipt:\n{response.Error}. Order ID {chequeTask.OrderId}");
                PluginContext.Operations.AddErrorMessage(response.Error, SmartScannerPlugin.PluginName);
            }
            else
            {
                _logger.Info($"Got exception in {nameof(AfterDoChequeAction)}: Unexpected error when sending the receipt. Order ID {chequeTask.OrderId}");
                PluginContext.Operations.AddErrorMessage("Непредвиденная ошибка при отправке чека", SmartScannerPlugin.PluginName);
            }
        }

        /// <summary>
        /// Any unsuccessful response throws, so the failure propagates out of the before-print
        /// hook. A success also shows a notification to the cashier.
        /// </summary>
        private void SendReceipt(ChequeTask chequeTask, ICashRegisterInfo device)
        {
            if (!PluginSettingsHelper.CheckConfigValid()) 
                return;

            var response = _receiptSyncService.SendReceiptAsync(chequeTask, device).Result;

            if (response.Success)
            {
                _logger.Info($"Check successfully sent. Order ID {chequeTask.OrderId}");
                PluginContext.Operations.AddNotificationMessage("Чек успешно отправлен", SmartScannerPlugin.PluginName);
            }
            else if (!string.IsNullOrEmpty(response.Error))
            {
                _logger.Info($"Got exception in {nameof(BeforeDoChequeAction)}: Error sending receipt:\n{response.Error}. Order ID {chequeTask.OrderId}");
                throw new Exception(response.Error);
            }
            else
            {
                _logger.Info($"Got exception in {nameof(BeforeDoChequeAction)}: Unexpected error when sending the receipt. Order ID {chequeTask.OrderId}");
                throw new Exception(response.Error);
            }
        }

        /// <summary>
        /// Always true.
        /// </summary>
        public bool IsPrimary
        {
            get { return true; }
        }
    }
}
