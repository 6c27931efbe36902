using Get.Plugin.Loyalty.Briraria.Selnoren.Dtos.Requests;
using Get.Plugin.Loyalty.Briraria.Selnoren.Dtos.Responses;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Models;

/// <summary>
/// Данные заказа, которые будут наполняться со временем. Для упрощения манипуляции с данными. Могли бы продуманно сериализовать хранимый JSON, но соглашусь на такой способ
/// </summary>
public class ExternalDataInfo
{
    // "если телефон, то показывать попап", а если не телефон, то просто рекомендация.
    public bool IsPhone { get; set; }

    // количество бонусов
    public int PointsOff { get; set; }

    // идентификатор.
    public string Identifier { get; set; }

    // /v2/process-operation-by-id ответ от этого метода после закрытия заказа
    public PosOrdersResponse PosOrdersResponse { get; set; }

    // /v2/process-operation-by-id
    public CustomerBindingsResponse CustomerBindingsResponse { get; set; }

    // /v2/process-operation-by-id
    public PointsRecalculateResponse PointsRecalculateResponse { get; set; }

    /// <summary>
    /// Stored with the other per-order data. Every member is settable, so the object can be filled
    /// in step by step over the order's life.
    /// </summary>
    public MarkAsClosedOrRefundRequest MarkAsClosedOrRefundRequest { get; set; }
}
