/*
 * Posts a request object as JSON to a relative endpoint and returns the parsed response, or
 * default on failure.
 */
using System.Threading.Tasks;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Interfaces
{
    public interface IApiClient
    {
        Task<TResponse> PostAsync<TRequest, TResponse>(string endpoint, TRequest data);
    }

}
