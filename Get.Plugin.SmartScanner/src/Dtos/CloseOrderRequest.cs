/*
 * Builds the JSON body that reports a closed order, or its refund, from a cheque task and the cash
 * register that printed it. The constructor looks the order up by id and fills the identity, date
 * and shift fields. For a sale it also expands the order's non-deleted items into ReceiptLineDto,
 * each holding a DishModifierDto per non-deleted modifier, and each payment into a PaymentLineDto.
 * For a refund the station, table and line lists stay null. System.Text.Json then drops them from
 * the output through their WhenWritingNull attributes.
 */
using System.Text.Json.Serialization;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Olap;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace Get.Plugin.SmartScanner.Dtos;

public class CloseOrderRequest
{
    public CloseOrderRequest(ChequeTask chequeTask, ICashRegisterInfo device)
    {
        var order = PluginContext.Operations.GetOrderById(chequeTask.OrderId);

        Guid = chequeTask.OrderId;
        // Number and PrintNumber both take the order's own number, while FdnRequest takes
        // PrintNumber from the cheque task.
        Number = order.Number;
        PrintNumber = order.Number;
        // Gives year-month-day, a literal T, then 24-hour time to whole seconds, with no fraction
        // and no offset.
        ReceiptDate = chequeTask.OperationTime.ToString("yyyy-MM-ddTHH:mm:ss");
        // If no cafe session is found for this register, ShiftNumber becomes 0 and ShiftDate stays
        // null.
        ShiftNumber = PluginContext.Operations.TryGetCafeSessionByCashRegister(device)?.Number ?? 0;
        ShiftDate = PluginContext.Operations.TryGetCafeSessionByCashRegister(device)?.OpenTime.ToString("yyyy-MM-dd");
        // Only a sale fills the receipt lines, payments, station and table; a refund sends just
        // the header fields.
        Mode = chequeTask.IsRefund ? "return" : "sale";
        if (!chequeTask.IsRefund)
        {
            ReceiptLines = GetReceiptLines(order);
            PaymentLines = GetPaymentLines(order);
            Station = new StationDto(device);
            Table = chequeTask.TableNumberLocalized;
        }
    }

    private static List<PaymentLineDto> GetPaymentLines(IOrder order)
    {
        // Makes one payment line per payment, in the order the order lists them.
        return order.Payments.Select<IPaymentItem, PaymentLineDto>(item => new PaymentLineDto(item)).ToList();
    }

    private static List<ReceiptLineDto> GetReceiptLines(IOrder order)
    {
        // Deleted items are dropped before conversion, so a voided dish never reaches the receipt
        // lines.
        return order.Items.Where(i => !i.Deleted)
            .Select(item => new ReceiptLineDto(item)).ToList();
    }

    [JsonRequired]
    public Guid Guid { get; set; }

    [JsonRequired]
    public string Mode { get; set; }

    [JsonRequired]
    public int Number { get; set; }

    [JsonRequired]
    public string ReceiptDate { get; set; }

    public int PrintNumber { get; set; }

    [JsonRequired]
    public int ShiftNumber { get; set; }

    [JsonRequired]
    public string ShiftDate { get; set; }

    /// <summary>
    /// Station is null for refunds, and WhenWritingNull then leaves it out of the serialised body.
    /// </summary>
    [JsonRequired, JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public StationDto Station { get; set; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string Table { get; set; }

    [JsonRequired, JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public List<ReceiptLineDto> ReceiptLines { get; set; }

    [JsonRequired, JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public List<PaymentLineDto> PaymentLines { get; set; }
}

public class ReceiptLineDto
{
    public ReceiptLineDto(IOrderRootItem orderRootItem)
    {
        // Only product items and compound items are handled. Any other root item leaves the Guids
        // empty, the sums zero and DishModifiers null.
        switch (orderRootItem)
        {
            case IOrderProductItem orderItem:
            {
                Guid = orderItem.Id;
                DishGuid = orderItem.Product.Id;
                Sum = orderItem.ResultSum;
                Amount = orderItem.Amount;
                DishModifiers = orderItem.AssignedModifiers.Where(x => !x.Deleted)
                    .Select(x => new DishModifierDto(x)).ToList();
                break;
            }
            case IOrderCompoundItem compoundItem:
            {
                Guid = compoundItem.Id;
                // A compound dish is identified by its primary component's product.
                DishGuid = compoundItem.PrimaryComponent.Product.Id;

                // Modifiers are gathered in a fixed order: common ones, then the primary
                // component's, then the secondary's. A missing secondary adds none.
                var modifierItems = compoundItem.CommonModifiers
                    .Concat(compoundItem.PrimaryComponent.Modifiers)
                    .Concat(compoundItem.SecondaryComponent?.Modifiers ?? Array.Empty<IOrderModifierItem>());

                // A missing secondary counts as 0. For example, a primary of 150 and a secondary
                // of 120 give a Sum of 270, and a primary of 150 alone gives 150.
                Sum = compoundItem.PrimaryComponent.ResultSum + (compoundItem.SecondaryComponent?.ResultSum ?? 0);
                Amount = compoundItem.Amount;
                DishModifiers = modifierItems.Where(x => !x.Deleted).Select(m => new DishModifierDto(m)).ToList();
                break;
            }
        }
    }

    [JsonRequired]
    public Guid Guid { get; set; }

    [JsonRequired]
    public Guid DishGuid { get; set; }

    [JsonRequired]
    public decimal Sum { get; set; }

    [JsonRequired]
    public decimal Amount { get; set; }

    /// <summary>
    /// Null when the root item type was not matched in the constructor.
    /// </summary>
    public List<DishModifierDto> DishModifiers { get; set; }
}

public class DishModifierDto
{
    public DishModifierDto(IOrderModifierItem orderModifierItem)
    {
        Guid = orderModifierItem.Id;
        ModifierGuid = orderModifierItem.Product.Id;
        Amount = orderModifierItem.Amount;
        Sum = orderModifierItem.ResultSum;
    }

    [JsonRequired]
    public Guid Guid { get; set; }

    [JsonRequired]
    public decimal Sum { get; set; }

    [JsonRequired]
    public Guid ModifierGuid { get; set; }

    public decimal Amount { get; set; }
}

public class PaymentLineDto
{
    /// <summary>
    /// CurrencyGuid is the payment type's id, not the payment's own id. The payment's own id goes
    /// into Guid.
    /// </summary>
    public PaymentLineDto(IPaymentItem paymentItem)
    {
        CurrencyGuid = paymentItem.Type.Id;
        Amount = paymentItem.Sum;
        Guid = paymentItem.Id;
    }

    [JsonRequired]
    public Guid CurrencyGuid { get; set; }

    [JsonRequired]
    public decimal Amount { get; set; }

    public Guid Guid { get; set; }
}
