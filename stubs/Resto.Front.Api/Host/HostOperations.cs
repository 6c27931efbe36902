// Stand-in for the POS front host: the in-memory host behind IOperationService (orders, payments,
// clients, custom data, order external data, registrations of payment systems, cheque processors
// and buttons, messages, printing). All host output goes to Console.Out.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Security.Authentication;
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

namespace Resto.Front.Api.Host
{
    internal enum ButtonPlace
    {
        PluginsMenu,
        OrderEditScreen,
        PaymentScreen
    }

    internal sealed class Button
    {
        public Guid Id { get; set; }
        public ButtonPlace Place { get; set; }
        public string Caption { get; set; }
        public Action<(IViewManager viewManager, IReceiptPrinter printer)> MenuCallback { get; set; }
        public Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> OrderCallback { get; set; }
        public Action<(IOrder order, IOperationService operationService, IViewManager viewManager, Guid buttonId)> PaymentCallback { get; set; }
    }

    internal sealed class HostOperations : IOperationService
    {
        private readonly object _sync = new object();

        public HostOperations(HostData data, IViewManager viewManager)
        {
            Data = data;
            ViewManager = viewManager;
            CafeSession = new CafeSession { Number = data.CafeSessionNumber, OpenTime = DateTime.Now };
        }

        public HostData Data { get; }
        public IViewManager ViewManager { get; }
        public List<Order> Orders { get; } = new List<Order>();
        public Order CurrentOrder { get; set; }
        public CafeSession CafeSession { get; set; }
        public Dictionary<string, IPaymentProcessor> PaymentSystems { get; } = new Dictionary<string, IPaymentProcessor>();
        public List<IChequeTaskProcessor> ChequeProcessors { get; } = new List<IChequeTaskProcessor>();
        public List<Button> Buttons { get; } = new List<Button>();
        public Dictionary<Guid, Client> Clients { get; } = new Dictionary<Guid, Client>();
        public Dictionary<string, string> CustomData { get; } = new Dictionary<string, string>();
        public int LastSaleNumber { get; set; }
        public int LastDocumentNumber { get; set; }

        public User DefaultUser => Data.Users.First();

        public void AddNotificationMessage(string message, string source, TimeSpan? displayDuration = null)
        {
            Console.Out.WriteLine($"[notification] {source}: {message}");
        }

        public void AddErrorMessage(string message, string source, TimeSpan? displayDuration = null)
        {
            Console.Out.WriteLine($"[error] {source}: {message}");
        }

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessPaymentReturnWithoutOrder = false, FiscalPaymentTypeGroup? fiscalPaymentTypeGroup = null)
        {
            lock (_sync)
            {
                if (PaymentSystems.ContainsKey(paymentProcessor.PaymentSystemKey))
                {
                    throw new InvalidOperationException($"Payment system '{paymentProcessor.PaymentSystemKey}' is already registered.");
                }

                PaymentSystems[paymentProcessor.PaymentSystemKey] = paymentProcessor;
            }

            return Disposable.Create(() =>
            {
                lock (_sync)
                {
                    PaymentSystems.Remove(paymentProcessor.PaymentSystemKey);
                }
            });
        }

        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor)
        {
            lock (_sync)
            {
                ChequeProcessors.Add(chequeTaskProcessor);
            }

            return Disposable.Create(() =>
            {
                lock (_sync)
                {
                    ChequeProcessors.Remove(chequeTaskProcessor);
                }
            });
        }

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter printer)> callback)
        {
            return AddButton(new Button { Place = ButtonPlace.PluginsMenu, Caption = caption, MenuCallback = callback });
        }

        public IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback, string iconGeometry = null)
        {
            return AddButton(new Button { Place = ButtonPlace.OrderEditScreen, Caption = caption, OrderCallback = callback });
        }

        public (Guid buttonId, IDisposable subscription) AddButtonToPaymentScreen(string caption, bool isChecked, bool iconOnly, Action<(IOrder order, IOperationService operationService, IViewManager viewManager, Guid buttonId)> callback, string iconGeometry = null)
        {
            var button = new Button { Place = ButtonPlace.PaymentScreen, Caption = caption, PaymentCallback = callback };
            return (button.Id, AddButton(button));
        }

        private IDisposable AddButton(Button button)
        {
            button.Id = Guid.NewGuid();
            lock (_sync)
            {
                Buttons.Add(button);
            }

            return Disposable.Create(() =>
            {
                lock (_sync)
                {
                    Buttons.Remove(button);
                }
            });
        }

        public ITerminal GetHostTerminal() => Data.Terminal;

        public ITerminalsGroup GetHostTerminalsGroup() => Data.TerminalsGroup;

        public IRestaurant GetHostRestaurant() => Data.Restaurant;

        public ICredentials AuthenticateByPin(string pin)
        {
            var user = Data.Users.FirstOrDefault(u => u.Pin == pin);
            if (user == null)
            {
                throw new AuthenticationException("Wrong PIN.");
            }

            return new Credentials(user);
        }

        public ICredentials GetDefaultCredentials() => new Credentials(DefaultUser);

        public IReadOnlyList<IPaymentType> GetPaymentTypes() => Data.PaymentTypes;

        public IReadOnlyList<IPaymentType> GetActivePaymentTypes(string paymentSystemKey)
        {
            return Data.PaymentTypes.Where(p => p.PaymentSystemKey == paymentSystemKey).ToList();
        }

        public IReadOnlyList<IDiscountType> GetDiscountTypes() => Data.DiscountTypes;

        public IReadOnlyList<IProduct> GetActiveProducts() => Data.Products;

        public IReadOnlyList<IProductTag> GetProductTags() => Data.ProductTags;

        public ICafeSession TryGetCafeSessionByCashRegister(ICashRegisterInfo cashRegister) => CafeSession;

        public PostResult GetCashRegisterData(ICashRegisterInfo cashRegister, ICredentials credentials)
        {
            return new CashRegisterResult
            {
                SerialNumber = Data.CashRegister.SerialNumber,
                FnSerialNumber = Data.CashRegister.FnSerialNumber,
                SaleNumber = LastSaleNumber,
                DocumentNumber = LastDocumentNumber
            };
        }

        public IOrder GetOrderById(Guid orderId)
        {
            return TryGetOrderById(orderId) ?? throw new InvalidOperationException($"Order {orderId} not found.");
        }

        public IOrder TryGetOrderById(Guid orderId)
        {
            lock (_sync)
            {
                return Orders.FirstOrDefault(o => o.Id == orderId);
            }
        }

        public Order FindOrder(IOrder order) => (Order)GetOrderById(order.Id);

        public void AddOrders(params Order[] orders)
        {
            lock (_sync)
            {
                Orders.AddRange(orders);
            }
        }

        public List<Order> AllOrders()
        {
            lock (_sync)
            {
                return Orders.ToList();
            }
        }

        public IReadOnlyList<IOrder> GetOrders(bool includeDeleted = false, bool includeDeletedItems = false)
        {
            lock (_sync)
            {
                return Orders.Where(o => includeDeleted || o.Status != OrderStatus.Deleted).ToList();
            }
        }

        public void TryEditCurrentOrder(Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> editAction)
        {
            var order = CurrentOrder ?? throw new OperationCanceledException("No order is open for editing.");
            editAction((order, this, ViewManager));
        }

        public IEditSession CreateEditSession() => new EditSession(this);

        public void SubmitChanges(IEditSession editSession, ICredentials credentials)
        {
            ((EditSession)editSession).Apply();
        }

        public IPaymentItem AddPaymentItem(decimal sum, IPaymentAdditionalData additionalData, IPaymentType paymentType, IOrder order, ICredentials credentials, IPointOfSale pointOfSale = null)
        {
            return AddPayment(FindOrder(order), paymentType, sum, PaymentStatus.New, false);
        }

        public IPaymentItem AddExternalPaymentItem(decimal sum, bool isProcessed, IPaymentAdditionalData additionalData, IPaymentAdditionalData processingData, IPaymentType paymentType, IOrder order, ICredentials credentials, IPointOfSale pointOfSale = null)
        {
            return AddPayment(FindOrder(order), paymentType, sum, isProcessed ? PaymentStatus.Processed : PaymentStatus.New, true);
        }

        public PaymentItem AddPayment(Order order, IPaymentType paymentType, decimal sum, PaymentStatus status, bool isExternal)
        {
            var item = new PaymentItem { Id = Guid.NewGuid(), Sum = sum, Type = paymentType, Status = status, IsExternal = isExternal };
            lock (_sync)
            {
                order.Payments = order.Payments.Concat(new[] { item }).ToList();
                Touch(order);
            }

            return item;
        }

        public void ChangePaymentItemSum(decimal sum, decimal minSum, decimal maxSum, IPaymentItem paymentItem, IOrder order, ICredentials credentials)
        {
            var hostOrder = FindOrder(order);
            lock (_sync)
            {
                var current = (PaymentItem)hostOrder.Payments.FirstOrDefault(p => p.Id == paymentItem.Id)
                    ?? throw new InvalidOperationException($"Payment {paymentItem.Id} is not in order #{hostOrder.Number}.");
                var changed = current.With(sum: Math.Min(Math.Max(sum, minSum), maxSum));
                hostOrder.Payments = hostOrder.Payments.Select(p => p.Id == changed.Id ? changed : p).ToList();
                Touch(hostOrder);
            }
        }

        public void DeletePaymentItem(IPaymentItem paymentItem, IOrder order, ICredentials credentials)
        {
            var hostOrder = FindOrder(order);
            lock (_sync)
            {
                hostOrder.Payments = hostOrder.Payments.Where(p => p.Id != paymentItem.Id).ToList();
                Touch(hostOrder);
            }
        }

        public bool AddClientToOrder(IOrder order, IClient client, ICredentials credentials)
        {
            var hostOrder = FindOrder(order);
            lock (_sync)
            {
                if (!hostOrder.CustomerIds.Contains(client.Id))
                {
                    hostOrder.CustomerIds = hostOrder.CustomerIds.Concat(new[] { client.Id }).ToList();
                    Touch(hostOrder);
                }
            }

            return true;
        }

        public void RemoveOrderClient(IOrder order, IClient client, ICredentials credentials)
        {
            var hostOrder = FindOrder(order);
            lock (_sync)
            {
                hostOrder.CustomerIds = hostOrder.CustomerIds.Where(id => id != client.Id).ToList();
                Touch(hostOrder);
            }
        }

        public void AddOrderExternalData(string key, string value, bool isPublic, IOrder order, ICredentials credentials)
        {
            var hostOrder = FindOrder(order);
            lock (_sync)
            {
                hostOrder.ExternalData = new Dictionary<string, string>(hostOrder.ExternalData) { [key] = value };
                Touch(hostOrder);
            }
        }

        public void DeleteOrderExternalData(string key, IOrder order, ICredentials credentials)
        {
            RemoveExternalData(FindOrder(order), key);
        }

        public void RemoveExternalData(Order hostOrder, string key)
        {
            lock (_sync)
            {
                var data = new Dictionary<string, string>(hostOrder.ExternalData);
                data.Remove(key);
                hostOrder.ExternalData = data;
                Touch(hostOrder);
            }
        }

        public string TryGetOrderExternalDataByKey(IOrder order, string key)
        {
            var hostOrder = (Order)TryGetOrderById(order.Id);
            return hostOrder != null && hostOrder.ExternalData.TryGetValue(key, out var value) ? value : null;
        }

        public IClient GetClientById(Guid clientId)
        {
            return TryGetClientById(clientId) ?? throw new InvalidOperationException($"Client {clientId} not found.");
        }

        public IClient TryGetClientById(Guid clientId)
        {
            lock (_sync)
            {
                return Clients.TryGetValue(clientId, out var client) ? client : null;
            }
        }

        public IReadOnlyList<IClient> SearchClients(string searchValue, ICredentials credentials, SearchType searchType, ClientFields fields)
        {
            bool Matches(string field) => !string.IsNullOrEmpty(field) && field.StartsWith(searchValue, StringComparison.OrdinalIgnoreCase);
            lock (_sync)
            {
                return Clients.Values
                    .Where(c => Matches(c.Name) || Matches(c.CardNumber) || Matches(c.Comment)
                        || c.Phones.Any(p => Matches(p.Value)) || c.Emails.Any(e => Matches(e.Value)))
                    .ToList();
            }
        }

        public IClient CreateClient(Guid id, string name, List<PhoneDto> phones, string cardNumber, DateTime dateCreated, ICredentials credentials)
        {
            var client = new Client
            {
                Id = id,
                Name = name,
                CardNumber = cardNumber,
                DateCreated = dateCreated,
                Phones = (phones ?? new List<PhoneDto>()).Select(p => (IPhone)new Phone { Value = p.PhoneValue, IsMain = p.IsMain }).ToList()
            };
            lock (_sync)
            {
                Clients.Add(id, client);
            }

            return client;
        }

        public void ChangeClientComment(string comment, IClient client, ICredentials credentials)
        {
            ((Client)GetClientById(client.Id)).Comment = comment;
        }

        public void ChangeClientGender(Gender gender, IClient client, ICredentials credentials)
        {
            ((Client)GetClientById(client.Id)).Gender = gender;
        }

        public void ChangeClientEmails(List<EmailDto> emails, IClient client, ICredentials credentials)
        {
            ((Client)GetClientById(client.Id)).Emails = emails.Select(e => (IEmail)new Email { Value = e.EmailValue, IsMain = e.IsMain }).ToList();
        }

        public string TryGetCustomData(string key)
        {
            lock (_sync)
            {
                return CustomData.TryGetValue(key, out var value) ? value : null;
            }
        }

        public void AddOrUpdateCustomData(string key, string value)
        {
            lock (_sync)
            {
                CustomData[key] = value;
            }
        }

        public bool TryRemoveCustomData(string key)
        {
            lock (_sync)
            {
                return CustomData.Remove(key);
            }
        }

        public IReadOnlyDictionary<string, string> GetAllCustomData()
        {
            lock (_sync)
            {
                return new Dictionary<string, string>(CustomData);
            }
        }

        public IPrinterQueueRef GetReportPrinter() => Data.ReportPrinter;

        public bool Print(IPrinterQueueRef printer, Document document, bool throwOnError = false)
        {
            PrintLines(((PrinterRef)printer).Name, DocumentText.Render(document));
            return true;
        }

        public void PrintLines(string printerName, IEnumerable<string> lines)
        {
            var output = Console.Out;
            output.WriteLine($"[print {printerName}]");
            foreach (var line in lines)
            {
                output.WriteLine(line);
            }

            output.WriteLine("[end print]");
        }

        /// <summary>Recomputes the order's sums and marks it as last changed on this terminal.</summary>
        public void Touch(Order order)
        {
            lock (_sync)
            {
                order.Recalculate();
                order.LastChangedTerminalId = Data.Terminal.Id;
            }
        }
    }

    /// <summary>Collects order changes and applies them all on SubmitChanges.</summary>
    internal sealed class EditSession : IEditSession
    {
        private readonly HostOperations _host;
        private readonly List<Action> _changes = new List<Action>();

        public EditSession(HostOperations host)
        {
            _host = host;
        }

        public void AddFlexibleSumDiscount(decimal discountSum, IDiscountType discountType, IOrder order)
        {
            _changes.Add(() =>
            {
                var hostOrder = _host.FindOrder(order);
                hostOrder.Discounts = hostOrder.Discounts.Concat(new[] { new DiscountItem { Id = Guid.NewGuid(), DiscountType = discountType, Sum = discountSum } }).ToList();
                _host.Touch(hostOrder);
            });
        }

        public void DeleteDiscount(IDiscountItem discountItem, IOrder order)
        {
            _changes.Add(() =>
            {
                var hostOrder = _host.FindOrder(order);
                var id = ((DiscountItem)discountItem).Id;
                hostOrder.Discounts = hostOrder.Discounts.Where(d => ((DiscountItem)d).Id != id).ToList();
                _host.Touch(hostOrder);
            });
        }

        public void DeleteOrderExternalData(string key, IOrder order)
        {
            _changes.Add(() => _host.RemoveExternalData(_host.FindOrder(order), key));
        }

        public void Apply()
        {
            foreach (var change in _changes)
            {
                change();
            }

            _changes.Clear();
        }
    }
}
