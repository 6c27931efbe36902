// Stand-in for the POS front host's plug-in API (Resto.Front.Api): orders, their items, payments
// and discounts as the host shows them to a plug-in (read-only views).
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Payments;

namespace Resto.Front.Api.Data.Orders
{
    /// <summary>
    /// The host API's order status enum has more values than these three, so code that switches
    /// over statuses only ever sees New, Closed and Deleted here.
    /// </summary>
    public enum OrderStatus
    {
        New,
        Closed,
        Deleted
    }

    public enum PaymentStatus
    {
        New,
        Processed
    }

    /// <summary>
    /// The host API's IOrder carries many more members than the ones modelled here.
    /// </summary>
    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        OrderStatus Status { get; }
        decimal ResultSum { get; }
        Guid LastChangedTerminalId { get; }
        Guid? GroupOrderId { get; }
        Guid? StornedOrderId { get; }
        DateTime? CloseTime { get; }
        IReadOnlyList<Guid> CustomerIds { get; }
        IReadOnlyList<ITable> Tables { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
        IReadOnlyList<IDiscountItem> Discounts { get; }
        IReadOnlyList<IAppliedDiscountItem> AppliedDiscounts { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
    }

    public interface ITable
    {
        int Number { get; }
    }

    public interface IOrderRootItem
    {
        Guid Id { get; }
        bool Deleted { get; }
    }

    public interface IOrderProductItem : IOrderRootItem
    {
        IProduct Product { get; }
        decimal Amount { get; }
        decimal Price { get; }
        decimal ResultSum { get; }
        IProductSize Size { get; }
        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    public interface IOrderCompoundItem : IOrderRootItem
    {
        decimal Amount { get; }
        IProductSize Size { get; }
        IOrderCompoundItemComponent PrimaryComponent { get; }
        IOrderCompoundItemComponent SecondaryComponent { get; }
        IReadOnlyList<IOrderModifierItem> CommonModifiers { get; }
    }

    public interface IOrderCompoundItemComponent
    {
        Guid Id { get; }
        IProduct Product { get; }
        decimal Price { get; }
        decimal ResultSum { get; }
        IReadOnlyList<IOrderModifierItem> Modifiers { get; }
    }

    public interface IOrderModifierItem
    {
        Guid Id { get; }
        IProduct Product { get; }
        decimal Amount { get; }
        decimal Price { get; }
        decimal Cost { get; }
        decimal ResultSum { get; }
        bool Deleted { get; }
    }

    public interface IPaymentItem
    {
        Guid Id { get; }
        decimal Sum { get; }
        IPaymentType Type { get; }
        PaymentStatus Status { get; }
        bool IsPrepay { get; }
    }

    public interface IDiscountType
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IDiscountItem
    {
        IDiscountType DiscountType { get; }
    }

    public interface IAppliedDiscountItem
    {
        IDiscountItem Discount { get; }
        decimal DiscountSum { get; }
        IReadOnlyDictionary<Guid, decimal> DiscountSumByOrderItemId { get; }
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentType
    {
        Guid Id { get; }
        string Name { get; }
        bool IsEnabled { get; }
        bool IsHidden { get; }
        bool IsCombinable { get; }
        bool FiscalizeAsDiscount { get; }
        bool ProcessAsDiscount { get; }
        bool PrintCheque { get; }
    }

    public interface IPaymentDataContext
    {
    }

    public interface IPaymentAdditionalData
    {
    }
}

namespace Resto.Front.Api.Data.Cheques
{
    public enum FiscalPaymentTypeGroup
    {
        Cash
    }
}

namespace Resto.Front.Api.Data.Assortment
{
    /// <summary>
    /// The host API knows more product kinds than Dish, Goods and Modifier.
    /// </summary>
    public enum ProductType
    {
        Dish,
        Goods,
        Modifier
    }

    public interface IProduct
    {
        Guid Id { get; }
        string Name { get; }
        string Number { get; }
        string MeasuringUnitName { get; }
        bool IsActive { get; }
        ProductType Type { get; }
        IReadOnlyList<IProductTag> ProductTags { get; }
    }

    public interface IProductTag
    {
        Guid Id { get; }
        string Value { get; }
    }

    public interface IProductSize
    {
        string Name { get; }
        int MenuIndex { get; }
    }
}
