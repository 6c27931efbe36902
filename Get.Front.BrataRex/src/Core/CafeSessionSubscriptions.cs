/*
 * Subscribes, on construction, to the front API's cafe session closing notification, and prints a
 * payment report each time a session closes. The handler picks closed orders that hold at least
 * one payment of PaymentProcessor.PaymentType and collects those payments. It sums them, asks the
 * report helper for an XML document with the total and passes that to the print helper. The
 * subscription lives in a CompositeDisposable, so calling Dispose stops further reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Xml.Linq;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Get.Front.BrataRex.Data.Interfaces.Helpers;
using Get.Front.BrataRex.Data.Interfaces.Services;
using Get.Front.BrataRex.Extensions;
using Get.Front.BrataRex.Services;

namespace Get.Front.BrataRex.Core {
    class CafeSessionSubscriptions : IDisposable {

        /// <summary>
        /// Подписки на события уровня сессии (очищается при закрытии смены)
        /// </summary>
        private readonly CompositeDisposable _subs;


        private readonly ILoggerService _log;
        private readonly IReportHelper _reportHelper;
        private readonly IPrintHelper _printHelper;


        public CafeSessionSubscriptions() {
            _log = ServiceFactory.GetService<ILoggerService>();
            _reportHelper = ServiceFactory.GetService<IReportHelper>();
            _printHelper = ServiceFactory.GetService<IPrintHelper>();

            // Keeping the subscription token here is what ties the handler's lifetime to this
            // object.
            _subs = new CompositeDisposable {
                PluginContext.Notifications.CafeSessionClosing.Subscribe(PrintLoyaltyReportBeforeClosingCafeSession)
            };
        }


        private void PrintLoyaltyReportBeforeClosingCafeSession((IReceiptPrinter receiptPrinter, IViewManager viewManager) tuple) {
            try {
                _log.Info("Let's try to calculate the amount of bonuses spent per day...");

                // If GetOrders yields null the list falls back to empty, so the count and sum are
                // zero and a report with a zero total is still built and printed.
                List<IOrder> closedOrders = PluginContext.Operations
                    .GetOrders(false, false)
                    ?.Where(IsClosedWithBonusPayment)
                    ?.ToList() ?? new List<IOrder>();
                _log.Info($"Closed orders count: {closedOrders.Count}");

                List<IPaymentItem> loyaltyPayments = GetPaymentsFromOrders(closedOrders);
                _log.Info($"Loyalty payments count: {loyaltyPayments.Count}");

                decimal totalLoyaltyPaymentSum = 0;
                // Adds the Sum of every collected payment, e.g. payments of 120 and 80 give 200.
                loyaltyPayments.ForEach(payment => totalLoyaltyPaymentSum += payment.Sum);

                _log.Info($"Loyalty payment sum: {totalLoyaltyPaymentSum}");

                XElement document = _reportHelper.GetReportDocument(totalLoyaltyPaymentSum);
                if (!_printHelper.PrintDocument(document))
                    _log.Error(new Exception("Failed to print bonus amount report."));
                else
                    _log.Info("Report on the amount of bonus payments has been successfully printed.");
            } catch (Exception ex) {
                // Any failure while collecting, summing or printing is logged here and not
                // rethrown out of the notification handler.
                _log.Error(ex);
            }           
        }


        private List<IPaymentItem> GetPaymentsFromOrders(List<IOrder> closedOrders) {
            List<IPaymentItem> paymentsCollector = new List<IPaymentItem>();
            foreach (var order in closedOrders) {
                // Only payments whose type id matches PaymentProcessor.PaymentType are kept, so an
                // order paid 300 in cash and 100 by that type contributes only the 100.
                foreach (var payment in order.Payments.Where(payment => payment.Type.Id.Equals(PaymentProcessor.PaymentType.Id))) {
                    paymentsCollector.Add(payment);
                }
            }
            return paymentsCollector;
        }


        private bool IsClosedWithBonusPayment(IOrder order) {
            if (order.Status == OrderStatus.Closed)
                return order.Payments.Any(payment => payment.Type.Id.Equals(PaymentProcessor.PaymentType.Id));

            return false;
        }


        public void Dispose() {
            _subs?.Dispose();
        }
    }
}
