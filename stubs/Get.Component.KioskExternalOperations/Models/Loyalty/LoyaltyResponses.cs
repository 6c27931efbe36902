// Stand-in for the maker's kiosk-operations component: the loyalty operations' responses and the wallet DTO,
// with the members the plug-ins set.
using System;
using System.Collections.Generic;
using Get.Component.KioskExternalOperations.Models.Common;
using Get.Component.KioskExternalOperations.Models.Common.DTOs;
using Get.Component.KioskExternalOperations.Models.Loyalty.DTOs;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.DTOs
{
    public class WalletToReturn
    {
        public decimal Balance { get; set; }
        public Guid Id { get; set; }
        public string Type { get; set; }
    }
}

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Responses
{
    public class InitializeExternalPluginResponse
    {
        public bool Compatible { get; set; }
        public string ExternalPluginVersion { get; set; }
    }

    public class LoyaltyCheckGuestResponse
    {
        public bool AuthRequiresVerification { get; set; }
    }

    public class LoyaltyIdentifyGuestResponse
    {
        public string CustomerId { get; set; }
        public string CustomerName { get; set; }
        public string CustomerPhone { get; set; }
        public WalletToReturn WalletToReturn { get; set; }
        public bool PointsEnabled { get; set; }
        public string LockCode { get; set; }
        public bool Verified { get; set; }
        public List<Message> Messages { get; set; }
    }

    public class Discount
    {
        public Guid DiscountTypeId { get; set; }
        public decimal DiscountSum { get; set; }
        public string DiscountTypeName { get; set; }
        public Dictionary<Guid, decimal> DiscountSumByOrderItemId { get; set; }
    }

    public class LoyaltyApplyDiscountsAndGiftedProductsResponse
    {
        public List<Discount> Discounts { get; set; }
    }

    /// <summary>MaxSum and Points are in minor units.</summary>
    public class LoyaltyHoldAuthResponse
    {
        public Guid PaymentTypeId { get; set; }
        public string ExtPaymentValidate { get; set; }
        public int MaxSum { get; set; }
        public int Points { get; set; }
        public int PointsEquiv { get; set; }
        public List<Message> Messages { get; set; }
        public string PaymentSystemKey { get; set; }
    }

    public class LoyaltyHoldPaymentResponse
    {
        public string PaymentSystemKey { get; set; }
        public int ApprovedSum { get; set; }
        public string Receipt { get; set; }
        public AdditionalInfo AdditionalInfo { get; set; }
        public List<Message> Messages { get; set; }
    }

    public class LoyaltyCheckOutResponse
    {
    }

    public class LoyaltyCancelPaymentResponse
    {
        public string Status { get; set; }
        public List<Message> Messages { get; set; }
        public string TransactionId { get; set; }
    }

    public class LoyaltyOrderChangedResponse
    {
        public string PaymentSystemKey { get; set; }
        public int ApprovedSum { get; set; }
        public string Receipt { get; set; }
        public AdditionalInfo AdditionalInfo { get; set; }
    }

    public class LoyaltyAddCouponResponse
    {
    }

    public class LoyaltyRegisterGuestResponse
    {
    }

    public class LoyaltyRequestCodeResponse
    {
    }

    public class LoyaltyVerifyCodeResponse
    {
    }
}
