using Get.Front.TalreRex.Data.Dto.HttpResponses;
using Resto.Front.Api.Data.Brd;

namespace Get.Front.TalreRex.Data.Interfaces.Helpers
{
    /// <summary>
    ///     Работа с клиентами фронта по данным гостя лояльности.
    /// </summary>
    public interface IClientHelper
    {
        string GetCustomerInfoAsStringForChoose(GetCustomerResponse getCustomerResponse);

        bool TryCreateClient(GetCustomerResponse customerInfo, out IClient client);
    }
}
