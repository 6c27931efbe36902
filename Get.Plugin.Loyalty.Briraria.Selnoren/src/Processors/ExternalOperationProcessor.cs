/*
 * Implements the kiosk's loyalty operations against the SELNOREN service, turning each kiosk
 * request into front-office order lookups plus blocking calls through the API client. Guest check
 * creates the remote order and customer binding and stores both responses as per-order external
 * data. Identify, discount, hold and cancel operations read that stored data back, and either
 * throw or return empty responses when it is absent, so they expect CheckGuest to have run for the
 * same order id. Hold-payment both writes off points remotely and adds a matching external payment
 * to the order. OrderChanged re-creates the remote order and binding under a new order id and
 * moves the stored data across, and six operations are marked unimplemented and throw
 * NotSupportedException.
 */
using Get.Component.KioskExternalOperations.Attributes;
using Get.Component.ExternalOperations.Constants;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Models.Common;
using Get.Component.KioskExternalOperations.Models.Common.DTOs;
using Get.Component.KioskExternalOperations.Models.Common.Requests;
using Get.Component.KioskExternalOperations.Models.Common.Responses;
using Get.Component.KioskExternalOperations.Models.Loyalty;
using Get.Component.KioskExternalOperations.Models.Loyalty.DTOs;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using Get.Plugin.Loyalty.Briraria.Selnoren.Api;
using Get.Plugin.Loyalty.Briraria.Selnoren.Configuration;
using Get.Plugin.Loyalty.Briraria.Selnoren.Core;
using Get.Plugin.Loyalty.Briraria.Selnoren.Dtos.Common;
using Get.Plugin.Loyalty.Briraria.Selnoren.Dtos.Requests;
using Get.Plugin.Loyalty.Briraria.Selnoren.Dtos.Responses;
using Get.Plugin.Loyalty.Briraria.Selnoren.Interfaces;
using Get.Plugin.Loyalty.Briraria.Selnoren.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Processors
{
    /// <summary>
    /// Apart from IdentifyGuest, every operation that takes an order id resolves it first and turns
    /// a missing order into an ExternalOperationException with the WrongOrder code, before any
    /// remote call is made.
    /// </summary>
    public class ExternalOperationProcessor : ILoyaltyExternalOperationsProcessor
    {
        /// <summary>
        /// Taken once per instance from the plugin context by the field initializer, which runs for
        /// both constructors, so PluginContext must already be usable when the processor is
        /// created; it is passed to AddExternalPaymentItem and DeleteOrderExternalData.
        /// </summary>
        private readonly ICredentials _credentials = PluginContext.Operations.GetDefaultCredentials();
        private readonly ILog _logger;
        private readonly IOrderHelper _orderHelper;
        private readonly IApiClient _apiClient;

        public ExternalOperationProcessor()
        {
        }

        /// <summary>
        /// Receives the logger, order helper and API client used by the operations and stores them
        /// as given, without null checks.
        /// </summary>
        public ExternalOperationProcessor(
            ILog logger,
            IOrderHelper orderHelper,
            IApiClient apiClient)
        {
            _logger = logger;
            _orderHelper = orderHelper;
            _apiClient = apiClient;
        }

        public LoyaltyCheckGuestResponse CheckGuestOperation(LoyaltyCheckGuestRequest loyaltyCheckGuestRequest)
        {
            var order = PluginContext.Operations.TryGetOrderById(loyaltyCheckGuestRequest.OrderId)
                ?? throw new ExternalOperationException((short)LoyaltyErrors.WrongOrder, $"Cannot get order by id: {loyaltyCheckGuestRequest.OrderId}");

            // The total sent to SELNOREN is the front-office result sum with the markup part of
            // the applied discounts taken back out, e.g. a result sum of 1100 with 100 of markup
            // sends 1000; the table number comes from the order's first table.
            var purchases = _orderHelper.BuildPurchases(order);
            var request = new PosOrdersRequest(
                order.Id.ToString(),
                order.Number.ToString(),
                order.ResultSum - _orderHelper.CalculateTotalMarkup(order.AppliedDiscounts),
                purchases,
                order.Tables.FirstOrDefault().Number);

            // Blocks on the async post; GetAwaiter().GetResult() rethrows the original exception
            // rather than wrapping it in AggregateException. A null response, or one without a
            // remote order id, aborts the check with WrongOrder.
            var response = _apiClient.PostAsync<PosOrdersRequest, PosOrdersResponse>(ApiEndpoints.PosOrders, request).GetAwaiter().GetResult();

            if (response == null || string.IsNullOrEmpty(response.OrderId))
            {
                throw new ExternalOperationException((short)LoyaltyErrors.WrongOrder, "Error creating order in SELNOREN");
            }

            CustomerBindingsRequest customerBindingsRequest;
            // Phone identifiers are sent with every leading '+' removed, e.g. "+123" becomes
            // "123"; card identifiers go unchanged in the second slot. Any other identifier type
            // throws ArgumentException instead of ExternalOperationException.
            if (loyaltyCheckGuestRequest.IdentifierType == Component.KioskExternalOperations.Enums.IdentifierType.Phone)
            {
                customerBindingsRequest = new CustomerBindingsRequest(loyaltyCheckGuestRequest.Identifier.TrimStart('+'), null);
            }
            else if (loyaltyCheckGuestRequest.IdentifierType == Component.KioskExternalOperations.Enums.IdentifierType.Card)
            {
                customerBindingsRequest = new CustomerBindingsRequest(null, loyaltyCheckGuestRequest.Identifier);
            }
            else
            {
                throw new ArgumentException("Loyalty identifier type must be phone or card only!");
            }

            // The binding endpoint is built from the same order id that was just posted, so it
            // relies on the remote order created above having succeeded.
            var customerBindingResponse = _apiClient.PostAsync<CustomerBindingsRequest, CustomerBindingsResponse>(ApiEndpoints.CustomerBindings(loyaltyCheckGuestRequest.OrderId), customerBindingsRequest).GetAwaiter().GetResult();
            if (customerBindingResponse == null || string.IsNullOrEmpty(customerBindingResponse.Id))
            {
                throw new ExternalOperationException((short)LoyaltyErrors.WrongOrder, "Error creating order in SELNOREN");
            }

            // Both remote responses are kept together with the raw identifier and its kind; later
            // operations read the binding's point figures from here, and OrderChanged uses
            // Identifier and IsPhone to repeat the binding.
            var externalData = new ExternalDataInfo
            {
                PosOrdersResponse = response,
                CustomerBindingsResponse = customerBindingResponse,
                Identifier = loyaltyCheckGuestRequest.Identifier,
                IsPhone = loyaltyCheckGuestRequest.IdentifierType == Component.KioskExternalOperations.Enums.IdentifierType.Phone
            };

            // Stored under the kiosk's order id, which is the key every later operation uses to
            // look it up.
            _orderHelper.TrySaveExternalData(externalData, loyaltyCheckGuestRequest.OrderId);

            // No code verification is requested, so the kiosk can go straight on to
            // identification.
            return new LoyaltyCheckGuestResponse
            {
                AuthRequiresVerification = false,
            };
        }

        public LoyaltyIdentifyGuestResponse IdentifyGuestOperation(LoyaltyIdentifyGuestRequest loyaltyIdentifyGuestRequest)
        {
            // Answers only from the data stored by CheckGuest and makes no remote call, so the
            // balance is the one returned at binding time.
            var externalData = _orderHelper.TryGetExternalData(loyaltyIdentifyGuestRequest.OrderId)
                ?? throw new ExternalOperationException((short)LoyaltyErrors.WrongGuest, "Guest details not found");

            // The binding id is used as both customer id and name, and the phone field echoes the
            // request identifier whether it was a phone or a card.
            return new LoyaltyIdentifyGuestResponse
            {
                CustomerId = externalData.CustomerBindingsResponse.Id,
                CustomerName = externalData.CustomerBindingsResponse.Id,
                CustomerPhone = loyaltyIdentifyGuestRequest.Identifier,
                WalletToReturn = new WalletToReturn
                {
                    Balance = externalData.CustomerBindingsResponse.PointCalcResult.AvailablePoints,
                    Id = Guid.NewGuid(),
                    Type = "BONUS",
                },
                PointsEnabled = !externalData.IsPhone && externalData.CustomerBindingsResponse.PointCalcResult.AvailablePoints > 0,
                LockCode = "",
                Verified = true,
                Messages = new List<Component.KioskExternalOperations.Models.Common.Message>(),
            };
        }

        public LoyaltyApplyDiscountsAndGiftedProductsResponse ApplyDiscountsAndGiftedProductsOperation(LoyaltyApplyDiscountsAndGiftedProductsRequest loyaltyApplyDiscountsAndGiftedProductsRequest)
        {
            // Starts as an empty response, which is what the kiosk gets whenever no SELNOREN
            // discount is applied, including every request not flagged IsFromNoEditableBasket.
            var response = new LoyaltyApplyDiscountsAndGiftedProductsResponse();

            var order = PluginContext.Operations.TryGetOrderById(loyaltyApplyDiscountsAndGiftedProductsRequest.OrderId)
                ?? throw new ExternalOperationException((short)LoyaltyErrors.WrongOrder, $"Cannot get order by id: {loyaltyApplyDiscountsAndGiftedProductsRequest.OrderId}");

            var externalData = _orderHelper.TryGetExternalData(loyaltyApplyDiscountsAndGiftedProductsRequest.OrderId)
                ?? throw new ExternalOperationException((short)LoyaltyErrors.WrongGuest, "Guest details not found");

            if (loyaltyApplyDiscountsAndGiftedProductsRequest.IsFromNoEditableBasket)
            {
                // A null stored discount counts as zero.
                var selnorenDiscount = externalData.CustomerBindingsResponse.SelnorenDiscount ?? 0;
                var existSelnorenDiscount = order.AppliedDiscounts.FirstOrDefault(i => i.Discount.DiscountType.Id == PluginSettingsHelper.SelnorenDiscountId);
                // Skipped when the discount is not positive or when the order already carries the
                // SELNOREN discount type with exactly that sum, so repeated calls do not apply it
                // again; e.g. 50 stored and 50 already applied returns the empty response.
                if (selnorenDiscount <= 0 || (existSelnorenDiscount != null && existSelnorenDiscount.DiscountSum == selnorenDiscount))
                {
                    _logger.Info($"No selnoren discount to apply for order #{order.Number}. Selnoren discount sum {selnorenDiscount}");
                    return response;
                }

                _orderHelper.ApplySelnorenDiscount(order, selnorenDiscount);

                // The order is read again after applying so that AppliedDiscounts includes the
                // discount just added; the earlier order object is not used after this.
                order = PluginContext.Operations.GetOrderById(order.Id);
                var newSelnorenDiscount = order.AppliedDiscounts.FirstOrDefault(i => i.Discount.DiscountType.Id == PluginSettingsHelper.SelnorenDiscountId);

                // If the re-read order has no SELNOREN discount, the response stays empty.
                if (newSelnorenDiscount != null)
                {
                    var discountType = PluginContext.Operations.GetDiscountTypes().FirstOrDefault(i => i.Id == PluginSettingsHelper.SelnorenDiscountId);
                    // Per-item sums are copied into a plain dictionary, keeping the first value
                    // for any repeated item id.
                    var discountSumByItemId = new Dictionary<Guid, decimal>();
                    foreach (var itemDiscountSum in newSelnorenDiscount.DiscountSumByOrderItemId)
                    {
                        if (!discountSumByItemId.ContainsKey(itemDiscountSum.Key))
                            discountSumByItemId.Add(itemDiscountSum.Key, itemDiscountSum.Value);
                    }

                    // The reported sum is read from the discount applied on the re-read order, not
                    // from the stored SELNOREN figure.
                    response.Discounts = new List<Component.KioskExternalOperations.Models.Loyalty.Responses.Discount>
                    {
                        new Component.KioskExternalOperations.Models.Loyalty.Responses.Discount
                        {
                            DiscountTypeId = PluginSettingsHelper.SelnorenDiscountId,
                            DiscountSum = newSelnorenDiscount.DiscountSum,
                            DiscountTypeName = discountType.Name,
                            DiscountSumByOrderItemId = discountSumByItemId
                        }
                    };
                }
            }

            return response;
        }

        /// <summary>
        /// Reports how many points the guest may spend: asks SELNOREN to recalculate the order with
        /// zero points, stores the answer, and converts its point figures to kiosk units.
        /// </summary>
        public LoyaltyHoldAuthResponse HoldAuthOperation(LoyaltyHoldAuthRequest loyaltyHoldAuthRequest)
        {
            var order = PluginContext.Operations.TryGetOrderById(loyaltyHoldAuthRequest.OrderId)
                ?? throw new ExternalOperationException((short)LoyaltyErrors.WrongOrder, $"Cannot get order by id: {loyaltyHoldAuthRequest.OrderId}");

            var externalData = _orderHelper.TryGetExternalData(loyaltyHoldAuthRequest.OrderId);
            if (externalData == null)
            {
                throw new ExternalOperationException((short)LoyaltyErrors.WrongGuest, "Guest details not found");
            }

            // Zero points are sent here; the amount to write off is sent later by
            // HoldPaymentOperation.
            var request = new PointsRecalculateRequest(0);
            var response = _apiClient.PostAsync<PointsRecalculateRequest, PointsRecalculateResponse>(ApiEndpoints.PointsRecalculate(loyaltyHoldAuthRequest.OrderId), request).GetAwaiter().GetResult();
            if (response == null || string.IsNullOrEmpty(response.Id))
            {
                throw new ExternalOperationException((short)LoyaltyErrors.WrongOrder, "Error writing off bonuses");
            }

            // The recalculation result replaces any earlier one in the stored data before the
            // response is built.
            externalData.PointsRecalculateResponse = response;
            _orderHelper.TrySaveExternalData(externalData, loyaltyHoldAuthRequest.OrderId);
            // Resolved from the container on each call; only its PaymentSystemKey is used.
            var paymentProcessor = DependencyInjectionContainer.GetService<IPaymentProcessor>();
            var holdAuthResponse = new LoyaltyHoldAuthResponse();

            // Without a configured payment type, the kiosk receives Guid.Empty as the payment type
            // id.
            holdAuthResponse.PaymentTypeId = SelnorenLoyaltyPlugin.PaymentType?.Id ?? Guid.Empty;
            holdAuthResponse.ExtPaymentValidate = "";
            // Amounts are scaled by 100 for the kiosk. With 251 available points and a rate of
            // 0.5, the product 125.5 is truncated to 125 and MaxSum becomes 12500, while Points
            // becomes 25100.
            holdAuthResponse.MaxSum = (int)(response.PointCalcResult.AvailablePoints * response.PointCalcResult.PointRate) * 100;
            holdAuthResponse.Points = response.PointCalcResult.AvailablePoints * 100;
            holdAuthResponse.PointsEquiv = 0;
            holdAuthResponse.Messages = new List<Component.KioskExternalOperations.Models.Common.Message>();
            holdAuthResponse.PaymentSystemKey = paymentProcessor.PaymentSystemKey;

            return holdAuthResponse;
        }

        /// <summary>
        /// Writes off the requested amount in SELNOREN, records it in the stored data, and mirrors
        /// it as an external payment on the order.
        /// </summary>
        public LoyaltyHoldPaymentResponse HoldPaymentOperation(LoyaltyHoldPaymentRequest loyaltyHoldPaymentRequest)
        {
            var order = PluginContext.Operations.TryGetOrderById(loyaltyHoldPaymentRequest.OrderId)
                ?? throw new ExternalOperationException((short)LoyaltyErrors.WrongOrder, $"Cannot get order by id: {loyaltyHoldPaymentRequest.OrderId}");

            var externalData = _orderHelper.TryGetExternalData(loyaltyHoldPaymentRequest.OrderId);
            if (externalData == null)
            {
                throw new ExternalOperationException((short)LoyaltyErrors.WrongGuest, "Guest details not found");
            }

            // PaymentSum arrives scaled by 100; dividing as decimal and then casting truncates,
            // e.g. 12550 becomes 125 points.
            var pointsOff = (int)((decimal)loyaltyHoldPaymentRequest.PaymentSum / 100);
            var request = new PointsRecalculateRequest(pointsOff);
            var response = _apiClient.PostAsync<PointsRecalculateRequest, PointsRecalculateResponse>(ApiEndpoints.PointsRecalculate(loyaltyHoldPaymentRequest.OrderId), request).GetAwaiter().GetResult();
            if (response == null || string.IsNullOrEmpty(response.Id))
            {
                throw new ExternalOperationException((short)LoyaltyErrors.WrongOrder, "Error writing off bonuses");
            }

            // PointsOff and the new recalculation are saved before the payment is added, so the
            // stored data records the write-off even if adding the payment then throws.
            externalData.PointsOff = pointsOff;
            externalData.PointsRecalculateResponse = response;
            _orderHelper.TrySaveExternalData(externalData, loyaltyHoldPaymentRequest.OrderId);

            // The external payment is added only when the plugin's payment type is set. The order
            // is read again first, and the amount passed is the truncated point count.
            if (SelnorenLoyaltyPlugin.PaymentType != null)
            {
                order = PluginContext.Operations.GetOrderById(loyaltyHoldPaymentRequest.OrderId);
                PluginContext.Operations.AddExternalPaymentItem(
                    pointsOff,
                    false,
                    null,
                    null,
                    SelnorenLoyaltyPlugin.PaymentType,
                    order,
                    _credentials,
                    null);
            }

            var holdPaymentResponse = new LoyaltyHoldPaymentResponse();
            holdPaymentResponse.PaymentSystemKey = loyaltyHoldPaymentRequest.PaymentSystemKey;
            // The approved sum echoes the requested sum in its scaled form.
            holdPaymentResponse.ApprovedSum = loyaltyHoldPaymentRequest.PaymentSum;
            holdPaymentResponse.Receipt = null;
            holdPaymentResponse.AdditionalInfo = new AdditionalInfo { OrderId = loyaltyHoldPaymentRequest.OrderId };
            holdPaymentResponse.Messages = new List<Component.KioskExternalOperations.Models.Common.Message>();

            return holdPaymentResponse;
        }

        /// <summary>
        /// The order must exist, but a guest that was never checked in is not an error: an empty
        /// response is returned with no remote call.
        /// </summary>
        public LoyaltyCheckOutResponse CheckoutGuestOperation(LoyaltyCheckOutRequest loyaltyCheckOutRequest)
        {
            var order = PluginContext.Operations.TryGetOrderById(loyaltyCheckOutRequest.OrderId) ??
                 throw new ExternalOperationException((short)LoyaltyErrors.WrongOrder,
                     $"Cannot get order by id: {loyaltyCheckOutRequest.OrderId}");

            var externalData = _orderHelper.TryGetExternalData(loyaltyCheckOutRequest.OrderId);
            if (externalData == null)
            {
                return new LoyaltyCheckOutResponse();
            }

            // Closes the SELNOREN order and removes the front-office discount through CancelOrder.
            CancelOrder(order);

            return new LoyaltyCheckOutResponse();
        }

        public InitializeExternalPluginResponse InitializeExternalPluginOperation(InitializeExternalPluginRequest initializeExternalPluginRequest)
        {
            // The version reported back to the kiosk is this plugin assembly's version.
            var assemblyName = Assembly.GetAssembly(typeof(SelnorenLoyaltyPlugin)).GetName();
            var isSupported = initializeExternalPluginRequest.KioskPluginVersion >= initializeExternalPluginRequest.MinimalSupportedKioskPluginVersion;

            // An older kiosk plugin shuts this plugin down through the plugin context, yet the
            // response is still returned, with Compatible set to false.
            if (!isSupported)
            {
                PluginContext.Shutdown($"Unsupported kiosk plugin version. Current version: {initializeExternalPluginRequest.KioskPluginVersion}, min version: {initializeExternalPluginRequest.MinimalSupportedKioskPluginVersion}");
            }

            return new InitializeExternalPluginResponse
            {
                Compatible = isSupported,
                ExternalPluginVersion = $"{assemblyName.Version}",
            };
        }

        /// <summary>
        /// Same guard and cancel path as checkout. When data exists, the response reports OK and
        /// echoes whatever the kiosk sent as HoldPaymentResponse in TransactionId.
        /// </summary>
        public LoyaltyCancelPaymentResponse CancelPaymentOperation(LoyaltyCancelPaymentRequest loyaltyCancelPaymentRequest)
        {
            var order = PluginContext.Operations.TryGetOrderById(loyaltyCancelPaymentRequest.OrderId) ??
                        throw new ExternalOperationException((short)LoyaltyErrors.WrongOrder,
                            $"Cannot get order by id: {loyaltyCancelPaymentRequest.OrderId}");

            var externalData = _orderHelper.TryGetExternalData(loyaltyCancelPaymentRequest.OrderId);
            if (externalData == null)
            {
                return new LoyaltyCancelPaymentResponse();
            }

            CancelOrder(order);

            return new LoyaltyCancelPaymentResponse
            {
                Status = "OK",
                Messages = new List<Component.KioskExternalOperations.Models.Common.Message>(),
                TransactionId = loyaltyCancelPaymentRequest.HoldPaymentResponse
            };
        }

        /// <summary>
        /// Moves a guest session from a temporary kiosk order to the real order that replaced it.
        /// The steps run in a fixed order: validate both orders, the stored data, the payment type
        /// and the paid sum; re-create the remote order and binding under the new id; close the
        /// temporary remote order; recalculate points for the new id; save the data and add the
        /// payment on the real order; then delete the data from the temporary order.
        /// </summary>
        public LoyaltyOrderChangedResponse OrderChangedOperation(LoyaltyOrderChangedRequest loyaltyOrderChangedRequest)
        {
            var tempGuestOrderId = loyaltyOrderChangedRequest.OrderId;
            var newRealOrderId = loyaltyOrderChangedRequest.NewOrderId;
            var paymentSystemKey = loyaltyOrderChangedRequest.PaymentSystemKey;

            var tempOrder = PluginContext.Operations.TryGetOrderById(tempGuestOrderId) ??
                            throw new ExternalOperationException((short)LoyaltyErrors.WrongOrder,
                                "Incorrect param \"orderId\".");

            var realOrder = PluginContext.Operations.TryGetOrderById(newRealOrderId) ??
                            throw new ExternalOperationException((short)LoyaltyErrors.WrongOrder,
                                "Incorrect param \"newOrderId\".");

            var externalData = _orderHelper.TryGetExternalData(tempGuestOrderId);
            if (externalData == null)
            {
                throw new ExternalOperationException((short)LoyaltyErrors.NoOrderExternalData,
                    "Cannot get externalData id from order data.");
            }

            // The payment type is needed both to sum the existing loyalty payments and to add the
            // new one, so its absence stops the operation before any remote call.
            if (SelnorenLoyaltyPlugin.PaymentType == null)
            {
                throw new ExternalOperationException((short)LoyaltyErrors.WrongOrder,
                    "Payment type is not initialized.");
            }

            // Only payments of the plugin's payment type on the temporary order are summed. A
            // total below 1 fails the operation, e.g. 0.5 is rejected while 125 goes on.
            var paymentSum = tempOrder.Payments.Where(x => x.Type.Id == SelnorenLoyaltyPlugin.PaymentType?.Id).Sum(x => x.Sum);
            if (paymentSum < 1)
            {
                throw new ExternalOperationException((short)LoyaltyErrors.WrongOrder,
                    $"Incorrect payments sum [{paymentSum}] for '{SelnorenLoyaltyPlugin.PaymentType?.Name}'");
            }

            var purchases = _orderHelper.BuildPurchases(tempOrder);
            // The remote order takes the real order's id and number but the temporary order's
            // total, purchases and table.
            var postOrderRequest = new PosOrdersRequest(
                realOrder.Id.ToString(),
                realOrder.Number.ToString(),
                tempOrder.ResultSum - _orderHelper.CalculateTotalMarkup(tempOrder.AppliedDiscounts),
                purchases,
                tempOrder.Tables.FirstOrDefault().Number);

            var response = _apiClient.PostAsync<PosOrdersRequest, PosOrdersResponse>(ApiEndpoints.PosOrders, postOrderRequest).GetAwaiter().GetResult();

            if (response == null || string.IsNullOrEmpty(response.OrderId))
            {
                throw new ExternalOperationException((short)LoyaltyErrors.WrongOrder, "Error creating order in SELNOREN");
            }

            var identifier = externalData.Identifier;
            CustomerBindingsRequest customerBindingsRequest;
            if (externalData.IsPhone)
            {
                customerBindingsRequest = new CustomerBindingsRequest(identifier.TrimStart('+'), null);
            }
            else
            {
                customerBindingsRequest = new CustomerBindingsRequest(null, identifier);
            }

            // Customer binding is done again with the stored identifier, against the new order id.
            var customerBindingResponse = _apiClient.PostAsync<CustomerBindingsRequest, CustomerBindingsResponse>(ApiEndpoints.CustomerBindings(newRealOrderId), customerBindingsRequest).GetAwaiter().GetResult();
            if (customerBindingResponse == null || string.IsNullOrEmpty(customerBindingResponse.Id))
            {
                throw new ExternalOperationException((short)LoyaltyErrors.WrongOrder, "Error creating order in SELNOREN");
            }

            var markAsClosedRequest = new MarkAsClosedOrRefundRequest(0);
            // Closes the temporary remote order with a zero amount and discards the result;
            // .Result wraps any failure in AggregateException. This runs before the points
            // recalculation, so a failure below leaves the temporary order closed.
            _ = _apiClient.PostAsync<MarkAsClosedOrRefundRequest, bool>(ApiEndpoints.MarkAsClosed(tempGuestOrderId), markAsClosedRequest).Result;

            // The loyalty paid sum, truncated to whole points, is written off against the new
            // order id, e.g. 125.75 becomes 125.
            var pointsRecalculateRequest = new PointsRecalculateRequest((int)paymentSum);
            var pointsRecalculateResponse = _apiClient.PostAsync<PointsRecalculateRequest, PointsRecalculateResponse>(ApiEndpoints.PointsRecalculate(newRealOrderId), pointsRecalculateRequest).GetAwaiter().GetResult();
            if (pointsRecalculateResponse == null || string.IsNullOrEmpty(pointsRecalculateResponse.Id))
            {
                throw new ExternalOperationException((short)LoyaltyErrors.WrongOrder, "Error writing off bonuses");
            }

            // A fresh record replaces the old one rather than changing it, keeping only the
            // identifier and its kind from the temporary order's data.
            externalData = new ExternalDataInfo
            {
                PosOrdersResponse = response,
                CustomerBindingsResponse = customerBindingResponse,
                Identifier = identifier,
                IsPhone = externalData.IsPhone,
                PointsOff = (int)paymentSum,
                PointsRecalculateResponse = pointsRecalculateResponse
            };

            _orderHelper.TrySaveExternalData(externalData, newRealOrderId);

            // The real order is read again before the payment is added, and the untruncated
            // paymentSum is passed here, unlike the whole points sent to SELNOREN.
            realOrder = PluginContext.Operations.GetOrderById(newRealOrderId);
            PluginContext.Operations.AddExternalPaymentItem(
                paymentSum,
                false,
                null,
                null,
                SelnorenLoyaltyPlugin.PaymentType,
                realOrder,
                _credentials,
                null);

            // The temporary order is read again so its external data can be deleted under the
            // plugin's key.
            tempOrder = PluginContext.Operations.TryGetOrderById(tempGuestOrderId);
            PluginContext.Operations.DeleteOrderExternalData(SelnorenLoyaltyPlugin.ExternalDataKey, tempOrder, _credentials);

            _logger.Info($"Moved external data from temporary order #{tempOrder.Number} to new order #{realOrder.Number}");

            // ApprovedSum is rescaled by 100 and truncated, e.g. 125.75 gives 12575;
            // AdditionalInfo carries the temporary order's id.
            return new LoyaltyOrderChangedResponse
            {
                PaymentSystemKey = paymentSystemKey,
                ApprovedSum = (int)(paymentSum * 100),
                Receipt = null,
                AdditionalInfo = new AdditionalInfo { OrderId = tempOrder.Id }
            };
        }

        /// <summary>
        /// Shared by checkout and payment cancel. It closes the remote order with a zero amount and
        /// then removes the SELNOREN discount from the front-office order, so if the remote call
        /// throws, the discount stays.
        /// </summary>
        private void CancelOrder(IOrder order)
        {
            var request = new MarkAsClosedOrRefundRequest(0);
            _ = _apiClient.PostAsync<MarkAsClosedOrRefundRequest, bool>(ApiEndpoints.MarkAsClosed(order.Id), request).Result;
            _orderHelper.RemoveSelnorenDiscount(order);
        }

        /// <summary>
        /// Coupon entry is not offered; the call always throws NotSupportedException.
        /// </summary>
        [MethodNotImplemented]
        public LoyaltyAddCouponResponse AddCouponOperation(LoyaltyAddCouponRequest loyaltyAddCouponRequest)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Images are not provided; the call always throws NotSupportedException.
        /// </summary>
        [MethodNotImplemented]
        public GetImageResponse GetImageOperation(GetImageRequest getImageRequest)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Guest registration is not offered; the call always throws NotSupportedException.
        /// </summary>
        [MethodNotImplemented]
        public LoyaltyRegisterGuestResponse RegisterGuestOperation(LoyaltyRegisterGuestRequest loyaltyRegisterGuestRequest)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// No code is ever sent, which matches CheckGuest never requiring verification; the call
        /// always throws.
        /// </summary>
        [MethodNotImplemented]
        public LoyaltyRequestCodeResponse RequestCodeOperation(LoyaltyRequestCodeRequest loyaltyRequestCodeRequest)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Offer selection is not offered; the call always throws NotSupportedException.
        /// </summary>
        [MethodNotImplemented]
        public SelectOffersResponse SelectOffersOperation(SelectOffersRequest selectOffersRequest)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Code verification is never needed because CheckGuest reports no verification, so this
        /// always throws.
        /// </summary>
        [MethodNotImplemented]
        public LoyaltyVerifyCodeResponse VerifyCodeOperation(LoyaltyVerifyCodeRequest loyaltyVerifyCodeRequest)
        {
            throw new NotSupportedException();
        }
    }
}
