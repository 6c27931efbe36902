// Stand-in for the maker's kiosk-operations component: the loyalty operations' requests, with the constructors
// and members the plug-ins use.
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
            KioskPluginName = kioskPluginName;
            KioskId = kioskId;
        }

        public Version KioskPluginVersion { get; }
        public Version MinimalSupportedKioskPluginVersion { get; }
        public string KioskPluginName { get; }
        public Guid KioskId { get; }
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
            IdentifierType = identifierType;
            OrderId = orderId;
        }

        public string Identifier { get; }
        public IdentifierType IdentifierType { get; }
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
            CustomerId = customerId;
            WalletId = walletId;
            LockCode = lockCode;
            OrderId = orderId;
        }

        public string CustomerId { get; }
        public string WalletId { get; }
        public string LockCode { get; }
        public Guid OrderId { get; }
    }

    public class LoyaltyHoldPaymentRequest
    {
        /// <param name="paymentSum">In minor currency units.</param>
        public LoyaltyHoldPaymentRequest(string customerId, Guid orderId, int paymentSum, string lockCode, Guid walletId, string paymentSystemKey)
        {
            CustomerId = customerId;
            OrderId = orderId;
            PaymentSum = paymentSum;
            LockCode = lockCode;
            WalletId = walletId;
            PaymentSystemKey = paymentSystemKey;
        }

        public string CustomerId { get; }
        public Guid OrderId { get; }
        public int PaymentSum { get; }
        public string LockCode { get; }
        public Guid WalletId { get; }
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
