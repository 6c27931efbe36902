// Stand-in for the maker's kiosk-operations component: the loyalty operations' requests, with the constructors
// the plug-in calls and the properties it reads (a constructor argument it never reads is not kept; the host's
// `extop` fills the rest from JSON through the constructors).
using System;
using Get.Component.KioskExternalOperations.Enums;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Requests
{
    public class InitializeExternalPluginRequest
    {
        public InitializeExternalPluginRequest(Version kioskPluginVersion, Version minimalSupportedKioskPluginVersion, string kioskPluginName, Guid kioskId)
        {
            KioskPluginVersion = kioskPluginVersion;
            MinimalSupportedKioskPluginVersion = minimalSupportedKioskPluginVersion;
        }

        public Version KioskPluginVersion { get; }
        public Version MinimalSupportedKioskPluginVersion { get; }
    }

    public class LoyaltyCheckGuestRequest
    {
        public LoyaltyCheckGuestRequest(IdentifierType identifierType, string identifier, Guid orderId)
        {
            IdentifierType = identifierType;
            Identifier = identifier;
            OrderId = orderId;
        }

        public IdentifierType IdentifierType { get; }
        public string Identifier { get; }
        public Guid OrderId { get; }
    }

    public class LoyaltyIdentifyGuestRequest
    {
        public LoyaltyIdentifyGuestRequest(string identifier, IdentifierType identifierType, Guid orderId)
        {
            Identifier = identifier;
            OrderId = orderId;
        }

        public string Identifier { get; }
        public Guid OrderId { get; }
    }

    public class LoyaltyApplyDiscountsAndGiftedProductsRequest
    {
        public LoyaltyApplyDiscountsAndGiftedProductsRequest(Guid orderId, bool isFromNoEditableBasket)
        {
            OrderId = orderId;
            IsFromNoEditableBasket = isFromNoEditableBasket;
        }

        public Guid OrderId { get; }
        public bool IsFromNoEditableBasket { get; }
    }

    public class LoyaltyHoldAuthRequest
    {
        public LoyaltyHoldAuthRequest(string customerId, string walletId, string lockCode, Guid orderId)
        {
            OrderId = orderId;
        }

        public Guid OrderId { get; }
    }

    public class LoyaltyHoldPaymentRequest
    {
        /// <param name="paymentSum">In minor currency units.</param>
        public LoyaltyHoldPaymentRequest(string customerId, Guid orderId, int paymentSum, string lockCode, Guid walletId, string paymentSystemKey)
        {
            OrderId = orderId;
            PaymentSum = paymentSum;
            PaymentSystemKey = paymentSystemKey;
        }

        public Guid OrderId { get; }
        public int PaymentSum { get; }
        public string PaymentSystemKey { get; }
    }

    public class LoyaltyCheckOutRequest
    {
        public LoyaltyCheckOutRequest(Guid orderId)
        {
            OrderId = orderId;
        }

        public Guid OrderId { get; }
    }

    public class LoyaltyCancelPaymentRequest
    {
        public LoyaltyCancelPaymentRequest(Guid orderId, string holdPaymentResponse)
        {
            OrderId = orderId;
            HoldPaymentResponse = holdPaymentResponse;
        }

        public Guid OrderId { get; }
        public string HoldPaymentResponse { get; }
    }

    /// <summary>The kiosk replaced the order it paid on (OrderId) by another (NewOrderId).</summary>
    public class LoyaltyOrderChangedRequest
    {
        public LoyaltyOrderChangedRequest(Guid orderId, Guid newOrderId, string paymentSystemKey)
        {
            OrderId = orderId;
            NewOrderId = newOrderId;
            PaymentSystemKey = paymentSystemKey;
        }

        public Guid OrderId { get; }
        public Guid NewOrderId { get; }
        public string PaymentSystemKey { get; }
    }

    public class LoyaltyAddCouponRequest
    {
    }

    public class LoyaltyRegisterGuestRequest
    {
    }

    public class LoyaltyRequestCodeRequest
    {
    }

    public class LoyaltyVerifyCodeRequest
    {
    }
}
