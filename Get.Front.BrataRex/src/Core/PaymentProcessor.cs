using Get.Front.BrataRex.Data.Interfaces.Helpers;
using Get.Front.BrataRex.Data.Interfaces.Services;
using Get.Front.BrataRex.Exceptions;
using Get.Front.BrataRex.Extensions;
using Get.Front.BrataRex.Localization;
using Get.Front.BrataRex.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using ICredentials = Resto.Front.Api.Data.Security.ICredentials;

namespace Get.Front.BrataRex.Core
{
    /// <summary>
    /// Класс обработки платежей
    /// </summary>
    sealed class PaymentProcessor : IPaymentProcessor
    {
        /// <summary>
        /// Класс логирования
        /// </summary>
        private readonly ILoggerService _log;

        /// <summary>
        /// Класс настроек
        /// </summary>
        private readonly ISettingsHelper _settingsHelper;

        /// <summary>
        /// Класс настраиваемых полей
        /// </summary>
        private readonly ICustomDataService _customDataService;

        /// <summary>
        /// Сервис работы с лояльностью
        /// </summary>
        private readonly ILoyaltyService _loyaltyService;

        /// <summary>
        /// Класс обработки платежей
        /// </summary>
        private readonly IPaymentProcessorHelper _paymentProcessorHelper;

        /// <summary>
        /// Класс для работы с заказом
        /// </summary>
        private readonly IOrderHelper _orderHelper;

        /// <summary>
        /// Конструктор
        /// </summary>
        public PaymentProcessor()
        {
            _paymentProcessor = this;

            _log = ServiceFactory.GetService<ILoggerService>();
            _settingsHelper = ServiceFactory.GetService<ISettingsHelper>();
            _customDataService = ServiceFactory.GetService<ICustomDataService>();
            _loyaltyService = ServiceFactory.GetService<ILoyaltyService>();
            _paymentProcessorHelper = ServiceFactory.GetService<IPaymentProcessorHelper>();
            _orderHelper = ServiceFactory.GetService<IOrderHelper>();
        }

        public string PaymentSystemKey
        {
            get
            {
                return "BrataRex API";
            }
        }

        public string PaymentSystemName
        {
            get
            {
                return "BrataRex API";
            }
        }

        /// <summary>
        /// Set by the constructor and read by the static PaymentType property; PaymentType must not
        /// be read before an instance has been created.
        /// </summary>
        private static PaymentProcessor _paymentProcessor { get; set; }

        /// <summary>
        /// Метод получения из фронт офиса платёжной системы, соответствующей данному расширению
        /// </summary>
        public static IPaymentType PaymentType
        {
            get
            {
                var log = ServiceFactory.GetService<ILoggerService>();

                // A null result from the front is treated as an empty list, so it ends in the
                // "payment type not found" branch rather than a null reference.
                var paymentTypes = PluginContext.Operations.GetActivePaymentTypes(_paymentProcessor.PaymentSystemKey)?.Where(p => p.IsEnabled).ToList() ?? new List<IPaymentType>();
                
                if (paymentTypes.Count == 0)
                {
                    PluginContext.Operations.AddErrorMessage(UIResources.PaymentTypeNotFound, CoreData.InstanceFullName);
                    log.Error("Payment type missing. Create a payment type and try it out.");
                    return null;
                }

                // Exactly one enabled payment type for this key is required; with several the
                // plugin cannot tell which one to use and returns null.
                if (paymentTypes.Count > 1)
                {
                    PluginContext.Operations.AddErrorMessage(UIResources.PaymentTypesTooMany, CoreData.InstanceFullName);
                    log.Error("More than one payment type found. Remove unnecessary payment types and try again.");
                    return null;
                }

                var paymentType = paymentTypes.First();

                // The payment type must be visible, combinable with other payments and fiscalized
                // as a discount; any other setup is rejected with null.
                if (paymentType.IsHidden || !paymentType.IsCombinable || !paymentType.FiscalizeAsDiscount)
                {
                    PluginContext.Operations.AddErrorMessage(UIResources.PaymentTypeIncorrectlSettings, CoreData.InstanceFullName);
                    log.Error("Payment type is configured incorrectly. Set up the correct payment type and try again.");
                    return null;
                }

                return paymentType;
            }
        }

        /// <summary>
        /// Проверка перед оплатой без окон ввода сумм и пин-кодов
        /// </summary>
        /// <param name="sum">Сумма платежа</param>
        /// <param name="orderId">Id заказа</param>
        /// <param name="paymentTypeId">Id типа платежа</param>
        /// <param name="context">Контекст</param>
        /// <returns></returns>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            // Always true, so the front may use the silent pay path for any sum and order.
            return true;
        }

        /// <summary>
        /// Результат добавления оплаты в сессию
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="paymentItem">Информация о платеже</param>
        /// <param name="cashier">Кассир</param>
        /// <param name="operationService">Сервис операциий с фросами</param>
        /// <param name="printer">Печать чека</param>
        /// <param name="viewManager">Загрузка окоун</param>
        /// <param name="context">Контекст</param>
        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                // Only the terminal that last changed the order handles the added payment; other
                // terminals return at once, so the balance request, dialog and rollback run on one
                // terminal only.
                if (PluginContext.Operations.GetHostTerminal().Id != order.LastChangedTerminalId)
                {
                    return;
                }

                if (!_settingsHelper.TryGetCredentials(out ICredentials credentials))
                {
                    throw new PaymentActionFailedException(UIResources.IncorrectPin, false);
                }

                // Every read of PaymentType queries the front again and may post an error message,
                // so it is not cached here.
                if (PaymentType == null)
                {
                    viewManager.ShowErrorPopup(UIResources.PaymentTypeIncorrectlSettings);

                    // Откат платежа
                    _paymentProcessorHelper.DeletePayment(order, paymentItem, operationService, credentials);
                    return;
                }

                if (!_orderHelper.TryGetTngClientFromOrder(order, out var tngClient) || tngClient == null)
                {
                    viewManager.ShowErrorPopup(UIResources.GuestNotFoundInOrderPaymentWillBeRemoved);

                    // Откат платежа
                    _paymentProcessorHelper.DeletePayment(order, paymentItem, operationService, credentials);
                    return;
                }

                // For an order already closed earlier, the payment sum is set back to the bonuses
                // written off before, with the same value passed as the limit.
                if (tngClient.OrderClosed)
                {
                    viewManager.ShowErrorPopup(UIResources.OrderClosedEarlierAddPrevPaymentSum);

                    // Откат платежа
                    _paymentProcessorHelper.ChangePaymentSum(tngClient.WriteOffBonuses, tngClient.WriteOffBonuses, order, paymentItem, operationService, credentials);
                    return;
                }

                var getLoyaltyRequest = new Data.Dto.HttpRequest.GetLoyaltyRequest()
                {
                    Mobile = tngClient.Mobile
                };

                // A null response from the loyalty service is turned into
                // PaymentActionFailedException, which the catch below answers by removing the
                // payment and rethrowing.
                var getLoyaltyResponse = _loyaltyService.GetLoyalty(getLoyaltyRequest) ?? throw new PaymentActionFailedException(UIResources.CheckBalanceFailedOnPaymentScreen, false);

                // The balance is refreshed from the service before each dialog, so the cap below
                // uses the current value, not a cached one.
                tngClient.BonusBalance = getLoyaltyResponse.BonusBalance;

                // Если сумма возможных бонусов равна 0, то откатываем платеж оплаты
                if (tngClient.BonusBalance <= 0)
                {
                    viewManager.ShowErrorPopup(UIResources.MaxBonusSumZeroPaymentWillBeRemoved);

                    // Откат платежа
                    _paymentProcessorHelper.DeletePayment(order, paymentItem, operationService, credentials);
                    return;
                }

                // Запрос на ввод суммы бонусов
                var visitorInputDialogResult = viewManager.ShowInputDialog(UIResources.EnterQuantity,
                    InputDialogTypes.Number, tngClient.BonusBalance);

                // A cancelled dialog, a non-numeric result or zero all remove the payment instead
                // of leaving an empty bonus payment in the order.
                if (visitorInputDialogResult == null || !(visitorInputDialogResult is NumberInputDialogResult number) || number.Number == 0)
                {
                    // Откат платежа
                    _paymentProcessorHelper.DeletePayment(order, paymentItem, operationService, credentials);
                    return;
                }
                
                // The cashier may type more than the balance; the sum is clamped to it. Example:
                // balance 300, input 500, payment becomes 300; input 120 stays 120.
                var sumPayment = number.Number > tngClient.BonusBalance ? tngClient.BonusBalance : number.Number;

                // The current balance is passed along with the chosen sum as the upper limit.
                _paymentProcessorHelper.ChangePaymentSum(sumPayment, tngClient.BonusBalance, order, paymentItem, operationService, credentials);
            }
            catch (Exception e) when (e is HttpRequestException || e is WebException || e is AuthorizeException)
            {
                // Credentials are read again here because the ones from the try block are out of
                // scope; the default credentials are used when the settings have none.
                if (!_settingsHelper.TryGetCredentials(out ICredentials credentials))
                {
                    credentials = operationService.GetDefaultCredentials();
                }

                viewManager.ShowErrorPopup(UIResources.CheckEthernetConnection);

                // Откат платежа
                _paymentProcessorHelper.DeletePayment(order, paymentItem, operationService, credentials);
            }
            catch (PaymentActionFailedException)
            {
                if (!_settingsHelper.TryGetCredentials(out ICredentials credentials))
                {
                    credentials = operationService.GetDefaultCredentials();
                }

                // Откат платежа
                _paymentProcessorHelper.DeletePayment(order, paymentItem, operationService, credentials);

                throw;
            }
            catch (Exception)
            {
                if (!_settingsHelper.TryGetCredentials(out ICredentials credentials))
                {
                    credentials = operationService.GetDefaultCredentials();
                }

                viewManager.ShowErrorPopup(UIResources.ErrorReadingOrReceivingData);

                // Откат платежа
                _paymentProcessorHelper.DeletePayment(order, paymentItem, operationService, credentials);
            }
        }

        /// <summary>
        /// Результат удаления оплаты из сессии
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="paymentItem">Информация о платеже</param>
        /// <param name="cashier">Кассир</param>
        /// <param name="operationService">Сервис операциий с фросами</param>
        /// <param name="printer">Печать чека</param>
        /// <param name="viewManager">Загрузка окоун</param>
        /// <param name="context">Контекст</param>
        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                // The flag passed here is false, while the return methods pass true for the same
                // call.
                _paymentProcessorHelper.CancelPayment(order.Id, false);
            }
            catch (PaymentActionFailedException)
            {
                throw;
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is WebException || ex is AuthorizeException)
            {
                _log.Error($"Error return pay for order {order.Number} ({order.Id})."); _log.Error(ex);

                // Every failure is rethrown as PaymentActionFailedException, so the front receives
                // a message instead of an arbitrary exception.
                throw new PaymentActionFailedException(string.Format(UIResources.ErrorAuthorizationInService, CoreData.LoyaltyServiceName), false);
            }
            catch (Exception ex)
            {
                _log.Error($"Error return pay for order {order.Number} ({order.Id})."); _log.Error(ex);

                throw new PaymentActionFailedException(UIResources.RefundErrorContactTechnicalSupport, false);
            }
        }
        
        /// <summary>
        /// Метод выполнения платежа (списания баллов)
        /// </summary>
        /// <param name="sum">Сумма платежа</param>
        /// <param name="order">Заказ</param>
        /// <param name="paymentItem">Информация о платеже</param>
        /// <param name="transactionId">Id транзакции</param>
        /// <param name="pointOfSale">Точка продажи</param>
        /// <param name="cashier">Кассир</param>
        /// <param name="operationService">Сервис операциий с фросами</param>
        /// <param name="printer">Печать чека</param>
        /// <param name="viewManager">Загрузка окоун</param>
        /// <param name="context">Контекст</param>
        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                // The sum argument is not used; the helper works from the order and payment item.
                _paymentProcessorHelper.Pay(order, paymentItem, viewManager);
            }
            catch (PaymentActionFailedException ex)
            {
                // Rewrapped with the same message and the flag false, whatever flag the helper
                // set.
                throw new PaymentActionFailedException(ex.Message, false);
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is WebException || ex is AuthorizeException)
            {
                _log.Error($"Error sending pay for order {order.Number} ({order.Id})."); _log.Error(ex);

                throw new PaymentActionFailedException(string.Format(UIResources.ErrorAuthorizationInService, CoreData.LoyaltyServiceName), false);
            }
            catch (Exception ex)
            {
                _log.Error($"Error sending pay for order {order.Number} ({order.Id}).");
                _log.Error(ex);

                throw new PaymentActionFailedException(UIResources.PayError, false);
            }
        }

        /// <summary>
        /// Метод выполнения платежа (списания баллов).
        /// Без окон во фронте
        /// </summary>
        /// <param name="sum">Сумма платежа</param>
        /// <param name="order">Заказ</param>
        /// <param name="paymentItem">Информация о платеже</param>
        /// <param name="transactionId">Id транзакции</param>
        /// <param name="pointOfSale">Точка продажи</param>
        /// <param name="cashier">Кассир</param>
        /// <param name="printer">Печать чека</param>
        /// <param name="context">Контекст</param>
        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer,  IPaymentDataContext context)
        {
            try
            {
                // No view manager is passed because this path runs without windows on the front.
                _paymentProcessorHelper.Pay(order, paymentItem, null);
            }
            catch (PaymentActionFailedException ex)
            {
                throw new PaymentActionFailedException(ex.Message, false);
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is WebException || ex is AuthorizeException)
            {
                _log.Error($"Error sending pay for order {order.Number} ({order.Id})."); _log.Error(ex);

                throw new PaymentActionFailedException(string.Format(UIResources.ErrorAuthorizationInService, CoreData.LoyaltyServiceName), false);
            }
            catch (Exception ex)
            {
                _log.Error($"Error sending pay for order {order.Number} ({order.Id})."); _log.Error(ex);

                throw new PaymentActionFailedException(UIResources.PayError, false);
            }
        }

        /// <summary>
        /// Возврат платежа
        /// </summary>
        /// <param name="sum">Сумма платежа</param>
        /// <param name="orderId">Id заказа</param>
        /// <param name="paymentTypeId">Id типа платежа</param>
        /// <param name="transactionId">Id транзакции</param>
        /// <param name="pointOfSale">Точка продажи</param>
        /// <param name="cashier">Кассир</param>
        /// <param name="printer">Печать чека</param>
        /// <param name="viewManager">Загрузка окоун</param>
        /// <param name="context">Контекст</param>
        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                // orderId.Value throws when orderId is null; that exception lands in the general
                // catch and becomes the refund error message.
                _paymentProcessorHelper.CancelPayment(orderId.Value, true);
            }
            catch (PaymentActionFailedException)
            {
                throw;
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is WebException || ex is AuthorizeException)
            {
                _log.Error($"Error return pay for order {orderId})."); _log.Error(ex);

                throw new PaymentActionFailedException(string.Format(UIResources.ErrorAuthorizationInService, CoreData.LoyaltyServiceName), false);
            }
            catch (Exception ex)
            {
                _log.Error($"Error return pay for order {orderId})."); _log.Error(ex);

                throw new PaymentActionFailedException(UIResources.RefundErrorContactTechnicalSupport, false);
            }
        }

        /// <summary>
        /// Возврат платежа без окон во фронте
        /// </summary>
        /// <param name="sum">Сумма платежа</param>
        /// <param name="orderId">Id заказа</param>
        /// <param name="paymentTypeId">Id типа платежа</param>
        /// <param name="transactionId">Id транзакции</param>
        /// <param name="pointOfSale">Точка продажи</param>
        /// <param name="cashier">Кассир</param>
        /// <param name="printer">Печать чека</param>
        /// <param name="context">Контекст</param>
        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            try
            {
                // As in ReturnPayment, a null orderId ends in the refund error message.
                _paymentProcessorHelper.CancelPayment(orderId.Value, true);
            }
            catch (PaymentActionFailedException)
            {
                throw;
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is WebException || ex is AuthorizeException)
            {
                _log.Error($"Error return pay for order {orderId})."); _log.Error(ex);

                throw new PaymentActionFailedException(string.Format(UIResources.ErrorAuthorizationInService, CoreData.LoyaltyServiceName), false);
            }
            catch (Exception ex)
            {
                _log.Error($"Error return pay for order {orderId})."); _log.Error(ex);

                throw new PaymentActionFailedException(UIResources.RefundErrorContactTechnicalSupport, false);
            }
        }

        /// <summary>
        /// Внутреннее сохранение кэш данных между формами скидки
        /// </summary>
        /// <param name="orderId">Id заказа</param>
        /// <param name="paymentTypeId">Id типа платежа</param>
        /// <param name="cashier">Кассир</param>
        /// <param name="printer">Печать чека</param>
        /// <param name="viewManager">Загрузка окоун</param>
        /// <param name="context">Контекст</param>
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Метод аварийной отмены оплаты по уже совершенному чеку
        /// </summary>
        /// <param name="sum">Сумма платежа</param>
        /// <param name="orderId">Id заказа</param>
        /// <param name="paymentTypeId">Id типа платежа</param>
        /// <param name="transactionId">Id транзакции</param>
        /// <param name="pointOfSale">Точка продажи</param>
        /// <param name="cashier">Кассир</param>
        /// <param name="printer">Печать чека</param>
        /// <param name="viewManager">Загрузка окон</param>
        /// <param name="context">Контекст</param>
        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Метод аварийной отмены оплаты по уже совершенному чеку
        /// </summary>
        /// <param name="sum">Сумма платежа</param>
        /// <param name="orderId">Id заказа</param>
        /// <param name="paymentTypeId">Id типа платежа</param>
        /// <param name="transactionId">Id транзакции</param>
        /// <param name="pointOfSale">Точка продажи</param>
        /// <param name="cashier">Кассир</param>
        /// <param name="printer">Печать чека</param>
        /// <param name="context">Контекст</param>
        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Метод вызывается при попытке оплатить черновой счёт. Выполняется ДО операций создания
        /// нового предварительного счёта и его печати
        /// </summary>
        /// <param name="order">Текущий заказ</param>
        /// <param name="paymentItem">Текущий платёж</param>
        /// <param name="cashier">Пользователь</param>
        /// <param name="operationService">Сервис операций</param>
        /// <param name="printer">Сервис печати</param>
        /// <param name="viewManager">Визуальный менеджер</param>
        /// <param name="context">Контекст дополнений</param>
        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Returning false means the plugin does not handle editing of a preliminary payment.
            return false;
        }

        /// <summary>
        /// Реализация возврата платежа без заказа в середине смены
        /// </summary>
        /// <param name="sum">Сумма платежа</param>
        /// <param name="orderId">Id заказа</param>
        /// <param name="paymentTypeId">Id типа платежа</param>
        /// <param name="pointOfSale">Точка продажи</param>
        /// <param name="cashier">Кассир</param>
        /// <param name="printer">Печать чека</param>
        /// <param name="viewManager">Загрузка окон</param>
        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier,
            IReceiptPrinter printer, IViewManager viewManager)
        {
        }

        public void Dispose()
        {
        }
    }
}
