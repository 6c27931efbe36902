// Stand-in for the POS front host: the host's own data objects behind the plug-in API views
// (orders, items, payments, discounts, clients, users, host organization, devices). Lists are
// replaced, never changed in place, so a plug-in enumerating an order never sees it change under it.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Olap;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Host
{
    internal sealed class Terminal : ITerminal
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    internal sealed class TerminalsGroup : ITerminalsGroup
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    internal sealed class Restaurant : IRestaurant
    {
        public string Name { get; set; }
        public string RegistrationNumber { get; set; }
    }

    internal sealed class PointOfSale : IPointOfSale
    {
    }

    internal sealed class User : IUser
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Pin { get; set; }
    }

    internal sealed class Credentials : ICredentials
    {
        public Credentials(User user) => User = user;
        public User User { get; }
    }

    internal sealed class Table : ITable
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
    }

    internal sealed class ProductTag : IProductTag
    {
        public Guid Id { get; set; }
        public string Value { get; set; }
    }

    internal sealed class Product : IProduct
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public string MeasuringUnitName { get; set; }
        public bool IsActive { get; set; }
        public ProductType Type { get; set; }
        public decimal Price { get; set; }
        public IReadOnlyList<IProductTag> ProductTags { get; set; } = new List<IProductTag>();
    }

    internal sealed class PaymentType : IPaymentType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string PaymentSystemKey { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsHidden { get; set; }
        public bool IsCombinable { get; set; }
        public bool FiscalizeAsDiscount { get; set; }
        public bool ProcessAsDiscount { get; set; }
        public bool PrintCheque { get; set; }
    }

    internal sealed class DiscountType : IDiscountType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    internal sealed class CashRegister : ICashRegisterInfo
    {
        public int Number { get; set; }
        public string FriendlyName { get; set; }
        public string SerialNumber { get; set; }
        public string FnSerialNumber { get; set; }
    }

    internal sealed class CafeSession : ICafeSession
    {
        public int Number { get; set; }
        public DateTime OpenTime { get; set; }
    }

    internal sealed class PrinterRef : IPrinterQueueRef, IReceiptPrinter
    {
        public PrinterRef(string name) => Name = name;
        public string Name { get; }
    }

    internal sealed class OrderEditScreen : IOrderEditScreen
    {
        public OrderEditScreen(IOrder order) => Order = order;
        public IOrder Order { get; }
    }

    internal sealed class PaymentScreen : IScreen
    {
        public PaymentScreen(IOrder order) => Order = order;
        public IOrder Order { get; }
    }

    internal sealed class NavigatingToPaymentScreenContext : INavigatingToPaymentScreenOperationContext
    {
    }

    internal sealed class PaymentDataContext : IPaymentDataContext
    {
    }

    internal sealed class Phone : IPhone
    {
        public string Value { get; set; }
        public bool IsMain { get; set; }
    }

    internal sealed class Email : IEmail
    {
        public string Value { get; set; }
        public bool IsMain { get; set; }
    }

    internal sealed class Client : IClient
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string CardNumber { get; set; }
        public DateTime DateCreated { get; set; }
        public string Comment { get; set; }
        public Gender Gender { get; set; }
        public IReadOnlyList<IPhone> Phones { get; set; } = new List<IPhone>();
        public IReadOnlyList<IEmail> Emails { get; set; } = new List<IEmail>();
    }

    internal sealed class ModifierItem : IOrderModifierItem
    {
        public Guid Id { get; set; }
        public IProduct Product { get; set; }
        public decimal Amount { get; set; }
        public decimal Price { get; set; }
        public decimal Cost => Price * Amount;
        public decimal ResultSum => Cost;
        public bool Deleted { get; set; }
    }

    internal sealed class ProductItem : IOrderProductItem
    {
        public Guid Id { get; set; }
        public bool Deleted { get; set; }
        public IProduct Product { get; set; }
        public decimal Amount { get; set; }
        public decimal Price { get; set; }
        /// <summary>Amount times price less this item's share of the order discounts.</summary>
        public decimal ResultSum { get; set; }
        public IProductSize Size => null;
        public IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; set; } = new List<IOrderModifierItem>();

        public decimal FullSum => Amount * Price;
    }

    internal sealed class PaymentItem : IPaymentItem
    {
        public Guid Id { get; set; }
        public decimal Sum { get; set; }
        public IPaymentType Type { get; set; }
        public PaymentStatus Status { get; set; }
        public bool IsPrepay { get; set; }
        public bool IsExternal { get; set; }

        /// <summary>A copy with the given sum or status; the order gets the copy in place of this item.</summary>
        public PaymentItem With(decimal? sum = null, PaymentStatus? status = null)
        {
            var copy = (PaymentItem)MemberwiseClone();
            copy.Sum = sum ?? Sum;
            copy.Status = status ?? Status;
            return copy;
        }
    }

    internal sealed class DiscountItem : IDiscountItem
    {
        public Guid Id { get; set; }
        public IDiscountType DiscountType { get; set; }
        public decimal Sum { get; set; }
    }

    internal sealed class AppliedDiscountItem : IAppliedDiscountItem
    {
        public IDiscountItem Discount { get; set; }
        public decimal DiscountSum { get; set; }
        public IReadOnlyDictionary<Guid, decimal> DiscountSumByOrderItemId { get; set; }
    }

    internal sealed class Order : IOrder
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
        public OrderStatus Status { get; set; }
        public Guid LastChangedTerminalId { get; set; }
        public Guid? GroupOrderId { get; set; }
        public Guid? StornedOrderId { get; set; }
        public DateTime? CloseTime { get; set; }
        public IReadOnlyList<Guid> CustomerIds { get; set; } = new List<Guid>();
        public IReadOnlyList<ITable> Tables { get; set; } = new List<ITable>();
        public IReadOnlyList<IOrderRootItem> Items { get; set; } = new List<IOrderRootItem>();
        public IReadOnlyList<IPaymentItem> Payments { get; set; } = new List<IPaymentItem>();
        public IReadOnlyList<IDiscountItem> Discounts { get; set; } = new List<IDiscountItem>();
        public IReadOnlyList<IAppliedDiscountItem> AppliedDiscounts { get; set; } = new List<IAppliedDiscountItem>();
        public Dictionary<string, string> ExternalData { get; set; } = new Dictionary<string, string>();
        public decimal ResultSum { get; set; }

        public IEnumerable<ProductItem> ActiveItems => Items.OfType<ProductItem>().Where(i => !i.Deleted);

        /// <summary>
        /// Spreads each discount over the items in proportion to their full sums (the last item takes
        /// the rounding rest) and recomputes item and order result sums.
        /// </summary>
        public void Recalculate()
        {
            var items = ActiveItems.ToList();
            var fullSum = items.Sum(i => i.FullSum + i.AssignedModifiers.Where(m => !m.Deleted).Sum(m => m.ResultSum));
            var shareByItem = items.ToDictionary(i => i.Id, i => 0m);
            var applied = new List<IAppliedDiscountItem>();
            foreach (DiscountItem discount in Discounts)
            {
                var sum = Math.Min(discount.Sum, fullSum - shareByItem.Values.Sum());
                var byItem = new Dictionary<Guid, decimal>();
                var rest = sum;
                for (var i = 0; i < items.Count; i++)
                {
                    var share = i == items.Count - 1 || fullSum == 0
                        ? rest
                        : Math.Round(sum * items[i].FullSum / fullSum, 2);
                    byItem[items[i].Id] = share;
                    shareByItem[items[i].Id] += share;
                    rest -= share;
                }

                applied.Add(new AppliedDiscountItem { Discount = discount, DiscountSum = sum, DiscountSumByOrderItemId = byItem });
            }

            foreach (var item in items)
            {
                item.ResultSum = item.FullSum - shareByItem[item.Id];
            }

            AppliedDiscounts = applied;
            ResultSum = fullSum - applied.Sum(a => a.DiscountSum);
        }
    }
}
