/*
 * Declares the loyalty service calls. DialogHelper first calls GetCustomers with the search text,
 * then GetCustomerByMemberShipNumber with the chosen member's number to read balances.
 */
using System.Collections.Generic;
using Get.Front.TalreRex.Data.Dto.HttpRequests;
using Get.Front.TalreRex.Data.Dto.HttpResponses;

namespace Get.Front.TalreRex.Data.Interfaces.Services
{
    /// <summary>
    ///     Сервис лояльности: авторизация, поиск гостя, баланс, списание и начисление.
    /// </summary>
    public interface ILoyaltyService
    {
        AuthorizationResponse Authorization(AuthorizationRequest request);

        /// <summary>
        /// Unlike the write-off call elsewhere, isRefund has no default here, so every caller must
        /// state the direction.
        /// </summary>
        bool ConsumerLoyalty(ConsumerLoyaltyRequest request, bool isRefund);

        bool ConsumerTopup(ConsumerTopupRequest request, bool isRefund);

        GetCustomerByMemberShipNumberResponse GetCustomerByMemberShipNumber(GetCustomerByMemberShipNumberRequest request);

        List<GetCustomerResponse> GetCustomers(GetCustomersRequest request);
    }
}
