/*
 * Hooks into fiscal cheque printing for orders paid with PaymentProcessor.PaymentType. Before a
 * cheque is printed, it sums the order's payments of that type and has the report helper build a
 * document that is printed after the cheque. After the cheque, it needs both stored custom data
 * for the order and a fiscal register result. It then builds a receipt link from the host
 * restaurant's registration number and the result's serial numbers, sale number and document sign,
 * and saves it back into the order's custom data. The other device hooks do nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Get.Front.BrataRex.Data.Dto.Core;
using Get.Front.BrataRex.Data.Interfaces.Helpers;
using Get.Front.BrataRex.Data.Interfaces.Services;
using Get.Front.BrataRex.Services;

namespace Get.Front.BrataRex.Core {

    /// <summary>
    /// Обработчик очередей задач указанного устройства
    /// </summary>
    class ChequeTaskProcessor : IChequeTaskProcessor {
        public bool IsPrimary => true;

        
        public BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device, 
                CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager) {
            var order = PluginContext.Operations.GetOrderById(chequeTask.OrderId);

            // если нет платежа ZP значит нет смысла выводить отчет
            bool validPaymentPresent = order.Payments.Any(p => p.Type.Id.Equals(PaymentProcessor.PaymentType.Id));
            // Orders without a payment of that type get no result, so no report document is
            // attached to their cheque.
            if (!validPaymentPresent) {
                return null;
            }


            IReportHelper reportHelper = ServiceFactory.GetService<IReportHelper>();
            // Sums every matching payment of the order, e.g. two payments of 100 and 50 produce a
            // report for 150.
            var sum = order.Payments.Where(p => p.Type.Id.Equals(PaymentProcessor.PaymentType.Id)).Sum(s => s.Sum);

            // формируем документ
            var document = reportHelper.GetReportDocument(sum);
            
            // The report goes into AfterCheque, so it is placed after the fiscal cheque rather
            // than before it.
            return new BeforeDoCheckActionResult {
                AfterCheque = new List<Document> { document }
            };
        }


        public void AfterDoCheckAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IViewManager viewManager) {
            ICustomDataService customDataService = ServiceFactory.GetService<ICustomDataService>();

            // пробуем достать информацию о заказе
            if (!customDataService.TryGet(chequeTask.OrderId, out CustomData data)) {
                // Without stored custom data for the order there is nowhere to keep the link, so
                // nothing else is done.
                return;
            }

            // если результат получен от фискального регистратора, формируем ссылку для чека в ОФД
            if (result is not CashRegisterResult cashRegisterResult) {
                // Only a CashRegisterResult carries the serial numbers, sale number and document
                // sign the link is built from; any other result type ends here.
                return;
            }
            

            // получаем информацию о ресторане
            IRestaurant host = PluginContext.Operations.GetHostRestaurant();

            // ссылку на чек из ОФД можно получить только имея ИНН юрлица(\РНМ в Резто), 
            // сериализатор из ответа на запрос кассы получается всегда пустой - мы не может его получить 
            string chequeLink = $"https://ofd.ru/rec/{host.RegistrationNumber}/" +
                $"{cashRegisterResult.SerialNumber}/{cashRegisterResult.FnSerialNumber}/" +
                $"{cashRegisterResult.SaleNumber}/" +
                $"{cashRegisterResult.DocumentSign}";

            // дополняем информацию о заказе линком
            data.ReceiptLink = chequeLink;
            // The link is stored through AddOrUpdate so it is kept in the order's custom data
            // record.
            customDataService.AddOrUpdate(data);
        }


        public void AfterOpenSession(ICashRegisterInfo device, PostResult result, IViewManager viewManager) {}


        public void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager) {}


        public void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager) {}


        public void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager) {}


        public void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager) {}


        public void BeforeOpenSession(ICashRegisterInfo device, IUser authUser, IViewManager viewManager) {}


        public void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager) {}


        public void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager) {}


        public void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager) {}


        public void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager) {}

    }
}
