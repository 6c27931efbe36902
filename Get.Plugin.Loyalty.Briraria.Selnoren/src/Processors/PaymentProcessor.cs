/*
 * Implements the front-office payment-processor contract for a payment type that can be used only
 * silently. CanPaySilently accepts any call whose order id resolves to an existing order. The
 * interactive entry points CollectData and Pay always throw PaymentActionFailedException. The
 * return callbacks and the interactive emergency-cancel callback all pass through Refund. Refund
 * loads the order and hands it to the IOrderHandler from the dependency container, together with
 * the name of the callback that triggered it.
 */
using System;
using Get.Plugin.Loyalty.Briraria.Selnoren.Core;
using Get.Plugin.Loyalty.Briraria.Selnoren.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Processors
{
    public class PaymentProcessor : IPaymentProcessor
    {
        private readonly ILog _logger;

        public string PaymentSystemKey => "SELNOREN BRIRARIA";
        public string PaymentSystemName => "SELNOREN BRIRARIA Api";

        public PaymentProcessor(ILog logger)
        {
            _logger = logger;
        }

        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            // A null id, or an id for which TryGetOrderById finds nothing, refuses silent payment
            // with a warning. Any existing order is accepted without checking the sum or the
            // payment type.
            if (orderId == null)
            {
                _logger.Warn("[CanPaySilently] OrderId is null. Returned false.");
                return false;
            }

            var order = PluginContext.Operations.TryGetOrderById(orderId.Value);
            if (order == null)
            {
                _logger.Warn("[CanPaySilently] Order is null. Returned false.");
                return false;
            }

            return true;
        }

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Rejected unconditionally, so this payment type cannot go through the interactive
            // collection flow.
            throw new PaymentActionFailedException("This payment type support only silent payment", false);
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Delegates to Refund with the callback name as the source; the sum and the
            // transaction id are not forwarded.
            Refund(orderId, nameof(EmergencyCancelPayment));
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            return;
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            return;
        }

        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            return;
        }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            return false;
        }

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Throws on every call, matching CollectData, so only the silent path can complete a
            // payment.
            throw new PaymentActionFailedException("This payment type support only silent payment", false);
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            Refund(orderId, nameof(ReturnPayment));
        }

        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            Refund(orderId, nameof(ReturnPaymentSilently));
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
            // orderId may be null on this path, in which case Refund only logs a warning and
            // returns.
            Refund(orderId, nameof(ReturnPaymentWithoutOrder));
        }
        
        private void Refund(Guid? orderId, string source)
        {
            try
            {
                // Logged before validation, so every call is recorded, including those that then
                // stop at a null id or a missing order.
                _logger.Info($"Refund: {source}. Order {orderId}");

                if (orderId == null)
                {
                    _logger.Warn($"[{source}] OrderId is null");
                    return;
                }
                var order = PluginContext.Operations.TryGetOrderById(orderId.Value);
                if (order == null)
                {
                    _logger.Warn($"[{source}] Order is null");
                    return;
                }

                // Resolved from the container at call time rather than injected through the
                // constructor like the logger.
                var orderHandler = DependencyInjectionContainer.GetService<IOrderHandler>();
                // The source string tells CancelPayment which callback triggered it, for example
                // "ReturnPaymentSilently".
                orderHandler.CancelPayment(order, source);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the calling front-office operation sees
                // no failure even when the cancellation did not happen.
                _logger.Error($"{ex}");
            }
        }
    }
}
