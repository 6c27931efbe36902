// Stand-in for the POS front host: loads one plug-in, sets PluginContext up over the in-memory host
// and runs the typed commands a cashier's actions stand for (orders, payments, closing, storno,
// buttons, cafe session, kiosk operations). No licence is granted: the real host checks the
// plug-in's licence module id, this stand-in leaves it alone.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api.Host
{
    public sealed class FrontHost : IDisposable
    {
        private readonly HostOperations _operations;
        private readonly HostNotifications _notifications = new HostNotifications();
        private readonly ConsoleViewManager _viewManager = new ConsoleViewManager();
        private readonly HostLog _log;
        private readonly PointOfSale _pointOfSale = new PointOfSale();
        private readonly List<string> _pluginDirectories = new List<string>();
        private IScreen _screen;
        private int _lastOrderNumber;
        private bool _shutdownRequested;
        private bool _disposed;

        public FrontHost(string hostJsonPath, string configsDirectory)
        {
            _operations = new HostOperations(HostData.Load(hostJsonPath), _viewManager);
            var configs = Path.GetFullPath(configsDirectory);
            var logs = Path.Combine(Path.GetDirectoryName(configs.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)) ?? configs, "logs");
            _log = new HostLog(logs, "host");
            PluginContext.Set(_operations, _notifications, _log, new Integration(configs), RequestShutdown);
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }

        public IFrontPlugin Plugin { get; private set; }

        public void LoadPlugin(string assemblyPath)
        {
            var fullPath = Path.GetFullPath(assemblyPath);
            _pluginDirectories.Add(Path.GetDirectoryName(fullPath));
            LoadPlugin(Assembly.LoadFrom(fullPath));
        }

        public void LoadPlugin(Assembly assembly)
        {
            var pluginType = assembly.GetTypes().FirstOrDefault(t => typeof(IFrontPlugin).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
                ?? throw new InvalidOperationException($"{assembly.GetName().Name} has no IFrontPlugin class.");
            _log.SetName(assembly.GetName().Name);
            try
            {
                Plugin = (IFrontPlugin)Activator.CreateInstance(pluginType, nonPublic: true);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        /// <summary>Runs one typed command; false after `quit` (or when the plug-in asked for shutdown).</summary>
        public bool Execute(string commandLine)
        {
            var line = (commandLine ?? string.Empty).Trim();
            if (line.Length == 0)
            {
                return !_shutdownRequested;
            }

            var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var command = words[0].ToLowerInvariant();
            var rest = line.Substring(words[0].Length).Trim();
            try
            {
                switch (command)
                {
                    case "quit":
                        DisposePlugin();
                        return false;
                    case "order":
                        OrderCommand(words);
                        break;
                    case "payscreen":
                        PayScreen();
                        break;
                    case "pay":
                        Pay(rest);
                        break;
                    case "unpay":
                        Unpay(rest);
                        break;
                    case "close":
                        Close();
                        break;
                    case "storno":
                        Storno(OrderByNumber(Arg(words, 1)));
                        break;
                    case "delete":
                        Delete(OrderByNumber(Arg(words, 1)));
                        break;
                    case "split":
                        Split(OrderByNumber(Arg(words, 1)), int.Parse(Arg(words, 2), CultureInfo.InvariantCulture));
                        break;
                    case "button":
                        PressButton(rest);
                        break;
                    case "session":
                        if (Arg(words, 1) != "close")
                        {
                            throw new ArgumentException("usage: session close");
                        }

                        CloseCafeSession();
                        break;
                    case "correction":
                        Correction(words.Length > 1 ? OrderByNumber(words[1]) : null);
                        break;
                    case "extop":
                        ExternalOperation(line);
                        break;
                    case "orders":
                        PrintOrders();
                        break;
                    default:
                        throw new ArgumentException($"unknown command '{words[0]}'");
                }
            }
            catch (Exception e)
            {
                HostError(e.Message);
            }

            if (_shutdownRequested)
            {
                DisposePlugin();
                return false;
            }

            return true;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            DisposePlugin();
            AppDomain.CurrentDomain.AssemblyResolve -= ResolveAssembly;
            ExternalOperationsRegistry.Clear();
            PluginContext.Set(null, null, null, null, null);
        }

        private void DisposePlugin()
        {
            var plugin = Plugin;
            Plugin = null;
            plugin?.Dispose();
        }

        private void RequestShutdown(string reason)
        {
            Console.Out.WriteLine($"[shutdown] {reason}");
            _shutdownRequested = true;
        }

        private Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name).Name;
            if (name == typeof(PluginContext).Assembly.GetName().Name)
            {
                return typeof(PluginContext).Assembly;
            }

            foreach (var directory in _pluginDirectories)
            {
                var path = Path.Combine(directory, name + ".dll");
                if (File.Exists(path))
                {
                    return Assembly.LoadFrom(path);
                }
            }

            return null;
        }

        // ---- orders ----

        private void OrderCommand(string[] words)
        {
            switch (Arg(words, 1))
            {
                case "new":
                    NewOrder();
                    break;
                case "add":
                    AddItem(Arg(words, 2), words.Length > 3 ? ParseDecimal(words[3]) : 1m);
                    break;
                case "select":
                    var order = OrderByNumber(Arg(words, 2));
                    _operations.CurrentOrder = order;
                    Console.Out.WriteLine($"order #{order.Number} selected");
                    ChangeScreen(new OrderEditScreen(order));
                    break;
                default:
                    throw new ArgumentException("usage: order new | order add <product number> [amount] | order select <number>");
            }
        }

        private void NewOrder()
        {
            var table = _operations.Data.Tables.First();
            var order = new Order
            {
                Id = Guid.NewGuid(),
                Number = ++_lastOrderNumber,
                Status = OrderStatus.New,
                Tables = new List<Data.Orders.ITable> { table }
            };
            _operations.Touch(order);
            _operations.AddOrders(order);

            _operations.CurrentOrder = order;
            Console.Out.WriteLine($"order #{order.Number} created (table {table.Number})");
            ChangeScreen(new OrderEditScreen(order));
            FireOrderChanged(order, EntityEventType.Created);
        }

        private void AddItem(string productNumber, decimal amount)
        {
            var order = OpenCurrentOrder();
            var product = _operations.Data.Products.FirstOrDefault(p => p.Number == productNumber)
                ?? throw new ArgumentException($"no product with number {productNumber}");
            if (product.Type == Data.Assortment.ProductType.Modifier)
            {
                var parent = order.ActiveItems.LastOrDefault() ?? throw new ArgumentException("a modifier needs a dish in the order first");
                var modifier = new ModifierItem { Id = Guid.NewGuid(), Product = product, Amount = amount, Price = product.Price };
                parent.AssignedModifiers = parent.AssignedModifiers.Concat(new[] { modifier }).ToList();
                _operations.Touch(order);
                Console.Out.WriteLine($"modifier {product.Name} x{Format(amount)} added to {parent.Product.Name}; order #{order.Number} total {Format(order.ResultSum)}");
            }
            else
            {
                var item = new ProductItem { Id = Guid.NewGuid(), Product = product, Amount = amount, Price = product.Price };
                order.Items = order.Items.Concat(new[] { item }).ToList();
                _operations.Touch(order);
                Console.Out.WriteLine($"{product.Name} x{Format(amount)} added; order #{order.Number} total {Format(order.ResultSum)}");
            }

            FireOrderChanged(order, EntityEventType.Updated);
        }

        private void PayScreen()
        {
            var order = OpenCurrentOrder();
            if (Cancelled("navigation", _notifications.NavigatingToPaymentScreenEvent.Fire((order, _pointOfSale, _operations, _viewManager, new NavigatingToPaymentScreenContext()))))
            {
                return;
            }

            Console.Out.WriteLine($"payment screen: order #{order.Number} total {Format(order.ResultSum)}, paid {Format(order.Payments.Sum(p => p.Sum))}");
            ChangeScreen(new PaymentScreen(order));
        }

        private void Pay(string arguments)
        {
            var order = OpenCurrentOrder();
            var (paymentType, sum) = ParsePaymentArguments(arguments);
            var amount = sum ?? Math.Max(0m, order.ResultSum - order.Payments.Sum(p => p.Sum));
            var processor = ProcessorOf(paymentType);
            try
            {
                // A cashier's payment of a plug-in payment system: the plug-in collects its data first (and may refuse).
                processor?.CollectData(order.Id, paymentType.Id, _operations.DefaultUser, _operations.Data.ReceiptPrinter, _viewManager, new PaymentDataContext());
            }
            catch (Exception e)
            {
                Console.Out.WriteLine($"[payment error] {paymentType.Name}: {e.Message}");
                return;
            }

            var item = _operations.AddPayment(order, paymentType, amount, PaymentStatus.New, false);
            Console.Out.WriteLine($"payment {paymentType.Name} {Format(amount)} added to order #{order.Number}");
            if (processor != null)
            {
                try
                {
                    processor.OnPaymentAdded(order, item, _operations.DefaultUser, _operations, _operations.Data.ReceiptPrinter, _viewManager, new PaymentDataContext());
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine($"[payment error] {paymentType.Name}: {e.Message}");
                    if (order.Payments.Any(p => p.Id == item.Id))
                    {
                        _operations.DeletePaymentItem(item, order, null);
                    }
                }
            }

            PrintPayments(order);
            FireOrderChanged(order, EntityEventType.Updated);
        }

        private void Unpay(string arguments)
        {
            var order = OpenCurrentOrder();
            var (paymentType, _) = ParsePaymentArguments(arguments);
            var item = order.Payments.LastOrDefault(p => p.Type.Id == paymentType.Id)
                ?? throw new ArgumentException($"order #{order.Number} has no {paymentType.Name} payment");
            var processor = ProcessorOf(paymentType);
            if (processor != null)
            {
                try
                {
                    processor.OnPaymentDeleting(order, item, _operations.DefaultUser, _operations, _operations.Data.ReceiptPrinter, _viewManager, new PaymentDataContext());
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine($"[payment error] {paymentType.Name}: {e.Message}");
                    return;
                }
            }

            _operations.DeletePaymentItem(item, order, null);
            Console.Out.WriteLine($"payment {paymentType.Name} {Format(item.Sum)} removed from order #{order.Number}");
            PrintPayments(order);
            FireOrderChanged(order, EntityEventType.Updated);
        }

        private void Close()
        {
            var order = OpenCurrentOrder();
            var paid = order.Payments.Sum(p => p.Sum);
            if (paid < order.ResultSum)
            {
                throw new InvalidOperationException($"order #{order.Number} is not fully paid: paid {Format(paid)} of {Format(order.ResultSum)}");
            }

            foreach (PaymentItem item in order.Payments.ToList())
            {
                if (item.Status == PaymentStatus.Processed)
                {
                    continue;
                }

                var processor = ProcessorOf(item.Type);
                if (processor != null)
                {
                    try
                    {
                        var context = new PaymentDataContext();
                        if (processor.CanPaySilently(item.Sum, order.Id, item.Type.Id, context))
                        {
                            processor.PaySilently(item.Sum, order, item, Guid.NewGuid(), _pointOfSale, _operations.DefaultUser, _operations.Data.ReceiptPrinter, context);
                        }
                        else
                        {
                            processor.Pay(item.Sum, order, item, Guid.NewGuid(), _pointOfSale, _operations.DefaultUser, _operations, _operations.Data.ReceiptPrinter, _viewManager, context);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.Out.WriteLine($"[payment error] {item.Type.Name}: {e.Message}");
                        return;
                    }
                }

                SetProcessed(order, item.Id);
            }

            if (!RunCheque(order, order, false))
            {
                return;
            }

            order.Status = OrderStatus.Closed;
            order.CloseTime = DateTime.Now;
            _operations.Touch(order);
            LeaveIfCurrent(order);
            Console.Out.WriteLine($"order #{order.Number} closed");
            FireOrderChanged(order, EntityEventType.Updated);
        }

        private void Storno(Order order)
        {
            if (order.Status != OrderStatus.Closed)
            {
                throw new InvalidOperationException($"order #{order.Number} is not closed");
            }

            foreach (var item in order.Payments)
            {
                var processor = ProcessorOf(item.Type);
                if (processor == null || item.Status != PaymentStatus.Processed)
                {
                    continue;
                }

                try
                {
                    processor.ReturnPayment(item.Sum, order.Id, item.Type.Id, Guid.NewGuid(), _pointOfSale, _operations.DefaultUser, _operations.Data.ReceiptPrinter, _viewManager, new PaymentDataContext());
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine($"[payment error] {item.Type.Name}: {e.Message}");
                    return;
                }
            }

            var refund = new Order
            {
                Id = Guid.NewGuid(),
                Number = ++_lastOrderNumber,
                Status = OrderStatus.Closed,
                StornedOrderId = order.Id,
                CloseTime = DateTime.Now,
                Tables = order.Tables,
                Items = order.Items,
                Discounts = order.Discounts,
                Payments = order.Payments.Select(p => (IPaymentItem)new PaymentItem { Id = Guid.NewGuid(), Sum = p.Sum, Type = p.Type, Status = PaymentStatus.Processed }).ToList()
            };
            _operations.Touch(refund);
            _operations.AddOrders(refund);

            RunCheque(refund, order, true);
            Console.Out.WriteLine($"order #{order.Number} storned by refund order #{refund.Number}");
            ReportHandlerErrors(_notifications.OrderStornedEvent.Fire((order, refund.Id, _operations.DefaultUser)));
        }

        private void Delete(Order order)
        {
            if (order.Status == OrderStatus.Deleted)
            {
                throw new InvalidOperationException($"order #{order.Number} is already deleted");
            }

            if (Cancelled("delete", _notifications.BeforeDeleteOrderEvent.Fire((order, _operations.DefaultUser, _viewManager))))
            {
                return;
            }

            order.Status = OrderStatus.Deleted;
            _operations.Touch(order);
            LeaveIfCurrent(order);
            Console.Out.WriteLine($"order #{order.Number} deleted");
            FireOrderChanged(order, EntityEventType.Updated);
        }

        private void Split(Order order, int count)
        {
            if (order.Status != OrderStatus.New || count < 2)
            {
                throw new InvalidOperationException($"order #{order.Number} cannot be split in {count}");
            }

            var parts = Enumerable.Range(0, count).Select(_ => new Order
            {
                Id = Guid.NewGuid(),
                Number = ++_lastOrderNumber,
                Status = OrderStatus.New,
                GroupOrderId = order.Id,
                Tables = order.Tables,
                CustomerIds = order.CustomerIds
            }).ToList();
            var items = order.Items.ToList();
            for (var i = 0; i < items.Count; i++)
            {
                var part = parts[i % count];
                part.Items = part.Items.Concat(new[] { items[i] }).ToList();
            }

            foreach (var part in parts)
            {
                _operations.Touch(part);
            }

            _operations.AddOrders(parts.ToArray());

            order.Items = new List<IOrderRootItem>();
            order.Status = OrderStatus.Deleted;
            _operations.Touch(order);
            LeaveIfCurrent(order);
            Console.Out.WriteLine($"order #{order.Number} split by cash registers into {string.Join(", ", parts.Select(p => "#" + p.Number))}");
            ReportHandlerErrors(_notifications.OrderSplittedEvent.Fire((order, parts.Select(p => p.Id).ToArray(), _operations.DefaultUser)));
        }

        // ---- cheques ----

        /// <summary>
        /// Runs a cheque task through the registered cheque processors, prints the cheque and the
        /// processors' documents, and hands the cash register result to the After hooks. False when
        /// a Before hook failed (no cheque printed).
        /// </summary>
        private bool RunCheque(Order chequeOrder, Order sourceOrder, bool isRefund)
        {
            var task = new ChequeTask
            {
                OrderId = chequeOrder.Id,
                OrderNumber = chequeOrder.Number,
                IsRefund = isRefund,
                OperationTime = DateTime.Now,
                TableNumberLocalized = chequeOrder.Tables.FirstOrDefault()?.Number.ToString(CultureInfo.InvariantCulture)
            };
            var device = _operations.Data.CashRegister;
            var afterCheque = new List<Document>();
            var before = EachChequeProcessor(processor =>
            {
#if LEGACY_CHEQUE_CONTRACT
                var beforeResult = processor.BeforeDoCheckAction(task, device, new Data.Device.CashRegisterChequeExtensions(), _viewManager);
                if (beforeResult?.AfterCheque != null)
                {
                    afterCheque.AddRange(beforeResult.AfterCheque);
                }
#else
                processor.BeforeDoChequeAction(task, device, new Data.Device.CashRegisterChequeExtensions(), _viewManager);
#endif
            }, stopOnError: true);
            if (!before)
            {
                return false;
            }

            var result = PrintCheque(chequeOrder, isRefund ? "REFUND" : "SALE", isRefund ? sourceOrder : null);
            foreach (var document in afterCheque)
            {
                _operations.Print(_operations.Data.ReceiptPrinter, document);
            }

#if LEGACY_CHEQUE_CONTRACT
            EachChequeProcessor(processor => processor.AfterDoCheckAction(task, result, device, _viewManager), stopOnError: false);
#else
            EachChequeProcessor(processor => processor.AfterDoChequeAction(task, result, device, _operations, _viewManager), stopOnError: false);
#endif
            return true;
        }

        /// <summary>
        /// Calls a hook of every registered cheque processor, telling each failure; with
        /// <paramref name="stopOnError"/> the first failure ends the calls and gives false.
        /// </summary>
        private bool EachChequeProcessor(Action<IChequeTaskProcessor> hook, bool stopOnError)
        {
            foreach (var processor in _operations.ChequeProcessors.ToList())
            {
                try
                {
                    hook(processor);
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine($"[cheque error] {e.Message}");
                    if (stopOnError)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private CashRegisterResult PrintCheque(Order order, string kind, Order refunded)
        {
            var register = _operations.Data.CashRegister;
            var result = new CashRegisterResult
            {
                SerialNumber = register.SerialNumber,
                FnSerialNumber = register.FnSerialNumber,
                SaleNumber = ++_operations.LastSaleNumber,
                DocumentNumber = ++_operations.LastDocumentNumber
            };
            result.DocumentSign = ((uint)$"{register.FnSerialNumber}/{result.DocumentNumber}/{order.Id}/{Format(order.ResultSum)}".GetHashCode()).ToString(CultureInfo.InvariantCulture);

            var lines = new List<string> { $"{kind} cheque #{result.SaleNumber} order #{order.Number}" + (refunded != null ? $" (refund of #{refunded.Number})" : "") };
            foreach (var item in order.ActiveItems)
            {
                lines.Add($"{item.Product.Name} x{Format(item.Amount)} = {Format(item.ResultSum)}");
                lines.AddRange(item.AssignedModifiers.Where(m => !m.Deleted).Select(m => $"  + {m.Product.Name} x{Format(m.Amount)} = {Format(m.ResultSum)}"));
            }

            lines.AddRange(order.AppliedDiscounts.Select(d => $"discount {d.Discount.DiscountType.Name} -{Format(d.DiscountSum)}"));
            lines.Add($"TOTAL {Format(order.ResultSum)}");
            lines.AddRange(order.Payments.Select(p => $"{p.Type.Name} {Format(p.Sum)}"));
            lines.Add($"cash register {register.SerialNumber} FN {register.FnSerialNumber} document {result.DocumentNumber} sign {result.DocumentSign}");
            _operations.PrintLines(_operations.Data.ReceiptPrinter.Name, lines);
            return result;
        }

        private void Correction(Order order)
        {
#if LEGACY_CHEQUE_CONTRACT
            throw new InvalidOperationException("correction cheques are not part of this host build's cheque contract");
#else
            order = order ?? _operations.CurrentOrder ?? _operations.AllOrders().LastOrDefault(o => o.Status == OrderStatus.Closed)
                ?? throw new InvalidOperationException("no order for a correction cheque");
            var task = new Ffd11CorrectionTask
            {
                OrderId = order.Id,
                OrderNumber = order.Number,
                IsRefund = order.StornedOrderId.HasValue,
                OperationTime = DateTime.Now,
                TableNumberLocalized = order.Tables.FirstOrDefault()?.Number.ToString(CultureInfo.InvariantCulture)
            };
            var device = _operations.Data.CashRegister;
            if (!EachChequeProcessor(processor => processor.BeforeDoFfd11CorrectionOnPaymentOrderAction(task, device, _viewManager), stopOnError: true))
            {
                return;
            }

            var result = PrintCheque(order, "CORRECTION", null);
            EachChequeProcessor(processor => processor.AfterDoFfd11CorrectionOnPaymentOrderAction(task, result, device, _viewManager), stopOnError: false);
#endif
        }

        // ---- buttons, cafe session, external operations, listing ----

        private void PressButton(string arguments)
        {
            var words = arguments.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            var places = new Dictionary<string, ButtonPlace> { ["menu"] = ButtonPlace.PluginsMenu, ["order"] = ButtonPlace.OrderEditScreen, ["payment"] = ButtonPlace.PaymentScreen };
            var buttons = _operations.Buttons.ToList();
            Button button = null;
            if (words.Length == 2 && places.TryGetValue(words[0].ToLowerInvariant(), out var place))
            {
                button = buttons.FirstOrDefault(b => b.Place == place && string.Equals(b.Caption, words[1], StringComparison.OrdinalIgnoreCase));
            }

            if (button == null)
            {
                var matches = buttons.Where(b => string.Equals(b.Caption, arguments, StringComparison.OrdinalIgnoreCase)).ToList();
                var preferred = _screen is PaymentScreen ? ButtonPlace.PaymentScreen
                    : _operations.CurrentOrder != null ? ButtonPlace.OrderEditScreen
                    : ButtonPlace.PluginsMenu;
                button = matches.FirstOrDefault(b => b.Place == preferred)
                    ?? matches.FirstOrDefault(b => b.Place == ButtonPlace.PluginsMenu)
                    ?? matches.FirstOrDefault();
            }

            if (button == null)
            {
                throw new ArgumentException($"no button '{arguments}'; buttons: {string.Join(", ", buttons.Select(b => $"{b.Place}: {b.Caption}"))}");
            }

            try
            {
                switch (button.Place)
                {
                    case ButtonPlace.PluginsMenu:
                        button.MenuCallback((_viewManager, _operations.Data.ReceiptPrinter));
                        break;
                    case ButtonPlace.OrderEditScreen:
                        button.OrderCallback((OpenCurrentOrder(), _operations, _viewManager));
                        break;
                    default:
                        button.PaymentCallback((OpenCurrentOrder(), _operations, _viewManager, button.Id));
                        break;
                }
            }
            catch (Exception e)
            {
                HostError($"button '{button.Caption}' failed: {e.Message}");
            }
        }

        private void CloseCafeSession()
        {
            ReportHandlerErrors(_notifications.CafeSessionClosingEvent.Fire((_operations.Data.ReceiptPrinter, _viewManager)));
            var closed = _operations.CafeSession;
            _operations.CafeSession = new CafeSession { Number = closed.Number + 1, OpenTime = DateTime.Now };
            Console.Out.WriteLine($"cafe session #{closed.Number} closed, session #{_operations.CafeSession.Number} opened");
        }

        private void ExternalOperation(string line)
        {
            var parts = line.Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 3)
            {
                throw new ArgumentException("usage: extop <service> <operation> <json>");
            }

            var json = parts.Length > 3 ? parts[3] : "{}";
            if (!ExternalOperationsRegistry.TryCall(parts[1], parts[2], json, out var output))
            {
                throw new ArgumentException($"no external operation {parts[1]}/{parts[2]}");
            }

            Console.Out.WriteLine(output);
        }

        private void PrintOrders()
        {
            var output = Console.Out;
            var orders = _operations.AllOrders();
            foreach (var order in orders)
            {
                output.WriteLine($"order #{order.Number} {order.Status} table {order.Tables.FirstOrDefault()?.Number} total {Format(order.ResultSum)}"
                    + (order.StornedOrderId.HasValue ? $" refund of #{orders.First(o => o.Id == order.StornedOrderId).Number}" : "")
                    + (order.GroupOrderId.HasValue ? $" split from #{orders.First(o => o.Id == order.GroupOrderId).Number}" : "")
                    + $" id {order.Id}");
                foreach (var item in order.ActiveItems)
                {
                    output.WriteLine($"  item {item.Product.Number} {item.Product.Name} x{Format(item.Amount)} = {Format(item.ResultSum)}");
                    foreach (var modifier in item.AssignedModifiers.Where(m => !m.Deleted))
                    {
                        output.WriteLine($"    modifier {modifier.Product.Number} {modifier.Product.Name} x{Format(modifier.Amount)} = {Format(modifier.ResultSum)}");
                    }
                }

                foreach (var payment in order.Payments)
                {
                    output.WriteLine($"  payment {payment.Type.Name} {Format(payment.Sum)} {payment.Status}");
                }

                foreach (var discount in order.AppliedDiscounts)
                {
                    output.WriteLine($"  discount {discount.Discount.DiscountType.Name} {Format(discount.DiscountSum)}");
                }

                foreach (var customerId in order.CustomerIds)
                {
                    var client = (Client)_operations.TryGetClientById(customerId);
                    output.WriteLine($"  customer {client?.Name} {customerId}");
                }

                foreach (var data in order.ExternalData)
                {
                    output.WriteLine($"  external {data.Key} = {data.Value}");
                }
            }
        }

        // ---- helpers ----

        private void ChangeScreen(IScreen screen)
        {
            _screen = screen;
            ReportHandlerErrors(_notifications.ScreenChangedEvent.Fire(screen));
        }

        private void FireOrderChanged(Order order, EntityEventType eventType)
        {
            ReportHandlerErrors(_notifications.OrderChangedEvent.Fire(new EntityChangedEventArgs<IOrder>(order, eventType)));
        }

        /// <summary>Reports the handlers' errors; true (told) when one of them cancelled the operation.</summary>
        private bool Cancelled(string operation, List<Exception> errors)
        {
            var cancel = errors.OfType<OperationCanceledException>().FirstOrDefault();
            ReportHandlerErrors(errors.Where(e => !(e is OperationCanceledException)));
            if (cancel != null)
            {
                Console.Out.WriteLine($"[{operation} cancelled] {cancel.Message}");
            }

            return cancel != null;
        }

        private void ReportHandlerErrors(IEnumerable<Exception> errors)
        {
            foreach (var error in errors)
            {
                HostError($"notification handler failed: {error.Message}");
            }
        }

        private static void HostError(string message)
        {
            Console.Out.WriteLine($"[error] host: {message}");
        }

        private void LeaveIfCurrent(Order order)
        {
            if (_operations.CurrentOrder == order)
            {
                _operations.CurrentOrder = null;
                _screen = null;
            }
        }

        private Order OpenCurrentOrder()
        {
            var order = _operations.CurrentOrder ?? throw new InvalidOperationException("no current order (use order new or order select)");
            if (order.Status != OrderStatus.New)
            {
                throw new InvalidOperationException($"order #{order.Number} is {order.Status}");
            }

            return order;
        }

        private Order OrderByNumber(string number)
        {
            var value = int.Parse(number, CultureInfo.InvariantCulture);
            return _operations.AllOrders().FirstOrDefault(o => o.Number == value) ?? throw new ArgumentException($"no order #{number}");
        }

        private IPaymentProcessor ProcessorOf(Data.Payments.IPaymentType paymentType)
        {
            var key = ((PaymentType)paymentType).PaymentSystemKey;
            return key != null && _operations.PaymentSystems.TryGetValue(key, out var processor) ? processor : null;
        }

        private (PaymentType type, decimal? sum) ParsePaymentArguments(string arguments)
        {
            var types = _operations.Data.PaymentTypes;
            var exact = types.FirstOrDefault(t => string.Equals(t.Name, arguments, StringComparison.OrdinalIgnoreCase));
            if (exact != null)
            {
                return (exact, null);
            }

            var split = arguments.LastIndexOf(' ');
            if (split > 0 && ConsoleViewManager.TryParseDecimal(arguments.Substring(split + 1), out var sum))
            {
                var name = arguments.Substring(0, split).Trim();
                var type = types.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
                if (type != null)
                {
                    return (type, sum);
                }
            }

            throw new ArgumentException($"no payment type '{arguments}'; payment types: {string.Join(", ", types.Select(t => t.Name))}");
        }

        private void SetProcessed(Order order, Guid paymentId)
        {
            order.Payments = order.Payments.Select(p => p.Id != paymentId ? p : ((PaymentItem)p).With(status: PaymentStatus.Processed)).ToList();
            _operations.Touch(order);
        }

        private void PrintPayments(Order order)
        {
            Console.Out.WriteLine($"order #{order.Number} total {Format(order.ResultSum)}, payments: "
                + (order.Payments.Count == 0 ? "none" : string.Join("; ", order.Payments.Select(p => $"{p.Type.Name} {Format(p.Sum)} {p.Status}"))));
        }

        private static string Arg(string[] words, int index)
        {
            return words.Length > index ? words[index].ToLowerInvariant() : string.Empty;
        }

        private static decimal ParseDecimal(string text)
        {
            return ConsoleViewManager.TryParseDecimal(text, out var value) ? value : throw new ArgumentException($"not a number: {text}");
        }

        internal static string Format(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);

        private sealed class Integration : IIntegrationService
        {
            private readonly string _configsDirectory;

            public Integration(string configsDirectory) => _configsDirectory = configsDirectory;

            public string GetConfigsDirectoryPath() => _configsDirectory;
        }
    }
}
