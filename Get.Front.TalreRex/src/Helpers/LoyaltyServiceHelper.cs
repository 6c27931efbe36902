/*
 * Reverses loyalty bonus and wallet payments whose requests are stored in an order's custom data.
 * Each method tags the stored request with the order number and sends it back through the loyalty
 * service with a second argument of true. On success it clears that request and saves the custom
 * data. A false result is logged and aborts with PaymentActionFailedException.
 */
using Get.Front.TalreRex.Data.Interfaces.Helpers;
using Get.Front.TalreRex.Data.Interfaces.Services;
using Get.Front.BrataRex.Localization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;

namespace Get.Front.TalreRex.Helpers
{
    internal class LoyaltyServiceHelper : ILoyaltyServiceHelper
    {
        private ILoggerService _log;
        private ILoyaltyService _loyaltyService;
        private ICustomDataService _customDataService;
        public LoyaltyServiceHelper(ILoggerService log, ILoyaltyService loyaltyService, ICustomDataService customDataService)
        {
            _log = log;
            _loyaltyService = loyaltyService;
            _customDataService = customDataService;
        }

        /// <summary>
        /// Precondition: customData.ConsumerLoyaltyRequest must be non-null. For order 15 its
        /// remarks become "Refund for order #15".
        /// </summary>
        public void RefundBonuses(IOrder order, Data.Dto.Core.CustomData customData, bool removeGuest)
        {
            customData.ConsumerLoyaltyRequest.Remarks = $"Refund for order #{order.Number}";
            if (!_loyaltyService.ConsumerLoyalty(customData.ConsumerLoyaltyRequest, true))
            {
                _log.Error("Return bonus payment result is null.");
                throw new PaymentActionFailedException(UIResources.RefundErrorContactTechnicalSupport, false);
            }

            // The request is cleared and saved only after the service accepts the refund, so a
            // failed refund leaves it stored.
            customData.ConsumerLoyaltyRequest = null;

            _customDataService.AddOrUpdate(customData);
        }

        /// <summary>
        /// Follows the same flow as RefundBonuses, but the order number goes into ReferenceNo of
        /// the top-up request, which must be non-null.
        /// </summary>
        public void RefundWallet(IOrder order, Data.Dto.Core.CustomData customData, bool removeGuest)
        {
            customData.ConsumeTopupRequest.ReferenceNo = $"Refund for order #{order.Number}";
            if (!_loyaltyService.ConsumerTopup(customData.ConsumeTopupRequest, true))
            {
                _log.Error("Return wallet payment result is null.");
                throw new PaymentActionFailedException(UIResources.WalletRefundErrorContactTechnicalSupport, false);
            }

            customData.ConsumeTopupRequest = null;

            _customDataService.AddOrUpdate(customData);
        }
    }
}
