/*
 * Registers one shared JsonSerializerOptions that ApiClient uses for requests and responses.
 * Property names are camelCased (OrderId becomes orderId), and null properties are left out when
 * writing.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.DependencyInjection;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Core
{
    public static class ServiceCollectionExtensions
    {
        public static void AddJsonOptions(this IServiceCollection services)
        {
            services.AddSingleton(new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
            });
        }
    }
}
