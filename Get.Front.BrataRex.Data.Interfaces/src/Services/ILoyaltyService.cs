using Get.Front.BrataRex.Data.Dto.HttpRequest;
using Get.Front.BrataRex.Data.Dto.HttpResponse;

namespace Get.Front.BrataRex.Data.Interfaces.Services
{
    /// <summary>
    /// Calls of the loyalty service.
    /// </summary>
    public interface ILoyaltyService
    {
        LoginResponse Authorization(LoginRequest request);

        GetLoyaltyResponse GetLoyalty(GetLoyaltyRequest request);

        /// <summary>
        /// Writes bonuses off, or returns them when <paramref name="isRefund"/> is true.
        /// </summary>
        bool SetLoaylity(SetLoaylityRequest request, bool isRefund = false);

        bool AddLastOrderMag(AddLastOrderMagRequest request);
    }
}
