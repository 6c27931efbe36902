// Stand-in for the POS front host's plug-in API (Resto.Front.Api): the operation service a
// plug-in calls (orders, payments, clients, custom data, registrations, messages, printing) and the
// edit session whose changes apply on SubmitChanges.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Olap;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public interface IOperationService
    {
        // Messages
        void AddNotificationMessage(string message, string source, TimeSpan? displayDuration = null);
        void AddErrorMessage(string message, string source, TimeSpan? displayDuration = null);

        // Registrations (each result removes the registration when disposed)
        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessPaymentReturnWithoutOrder = false, FiscalPaymentTypeGroup? fiscalPaymentTypeGroup = null);
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor);
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter printer)> callback);
        IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback, string iconGeometry = null);
        (Guid buttonId, IDisposable subscription) AddButtonToPaymentScreen(string caption, bool isChecked, bool iconOnly, Action<(IOrder order, IOperationService operationService, IViewManager viewManager, Guid buttonId)> callback, string iconGeometry = null);

        // Host data
        ITerminal GetHostTerminal();
        ITerminalsGroup GetHostTerminalsGroup();
        IRestaurant GetHostRestaurant();
        ICredentials AuthenticateByPin(string pin);
        ICredentials GetDefaultCredentials();
        IReadOnlyList<IPaymentType> GetPaymentTypes();
        IReadOnlyList<IPaymentType> GetActivePaymentTypes(string paymentSystemKey);
        IReadOnlyList<IDiscountType> GetDiscountTypes();
        IReadOnlyList<IProduct> GetActiveProducts();
        IReadOnlyList<IProductTag> GetProductTags();
        ICafeSession TryGetCafeSessionByCashRegister(ICashRegisterInfo cashRegister);
        PostResult GetCashRegisterData(ICashRegisterInfo cashRegister, ICredentials credentials);

        // Orders
        IOrder GetOrderById(Guid orderId);
        IOrder TryGetOrderById(Guid orderId);
        IReadOnlyList<IOrder> GetOrders(bool includeDeleted = false, bool includeDeletedItems = false);
        void TryEditCurrentOrder(Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> editAction);
        IEditSession CreateEditSession();
        void SubmitChanges(IEditSession editSession, ICredentials credentials);
        IPaymentItem AddPaymentItem(decimal sum, IPaymentAdditionalData additionalData, IPaymentType paymentType, IOrder order, ICredentials credentials, IPointOfSale pointOfSale = null);
        IPaymentItem AddExternalPaymentItem(decimal sum, bool isProcessed, IPaymentAdditionalData additionalData, IPaymentAdditionalData processingData, IPaymentType paymentType, IOrder order, ICredentials credentials, IPointOfSale pointOfSale = null);
        void ChangePaymentItemSum(decimal sum, decimal minSum, decimal maxSum, IPaymentItem paymentItem, IOrder order, ICredentials credentials);
        void DeletePaymentItem(IPaymentItem paymentItem, IOrder order, ICredentials credentials);
        bool AddClientToOrder(IOrder order, IClient client, ICredentials credentials);
        void RemoveOrderClient(IOrder order, IClient client, ICredentials credentials);
        void AddOrderExternalData(string key, string value, bool isPublic, IOrder order, ICredentials credentials);
        void DeleteOrderExternalData(string key, IOrder order, ICredentials credentials);
        string TryGetOrderExternalDataByKey(IOrder order, string key);

        // Clients
        IClient GetClientById(Guid clientId);
        IClient TryGetClientById(Guid clientId);
        IReadOnlyList<IClient> SearchClients(string searchValue, ICredentials credentials, SearchType searchType, ClientFields fields);
        IClient CreateClient(Guid id, string name, List<PhoneDto> phones, string cardNumber, DateTime dateCreated, ICredentials credentials);
        void ChangeClientComment(string comment, IClient client, ICredentials credentials);
        void ChangeClientGender(Gender gender, IClient client, ICredentials credentials);
        void ChangeClientEmails(List<EmailDto> emails, IClient client, ICredentials credentials);

        // Custom data (plug-in key/value storage)
        string TryGetCustomData(string key);
        void AddOrUpdateCustomData(string key, string value);
        bool TryRemoveCustomData(string key);
        IReadOnlyDictionary<string, string> GetAllCustomData();

        // Printing
        IPrinterQueueRef GetReportPrinter();
        bool Print(IPrinterQueueRef printer, Document document, bool throwOnError = false);
    }

    public interface IEditSession
    {
        void AddFlexibleSumDiscount(decimal discountSum, IDiscountType discountType, IOrder order);
        void DeleteDiscount(IDiscountItem discountItem, IOrder order);
        void DeleteOrderExternalData(string key, IOrder order);
    }
}
