/*
 * Registers one JsonSerializerOptions instance shared by all consumers. It writes camelCase names,
 * matches names case-insensitively when reading, and leaves non-ASCII text unescaped.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Get.Plugin.SmartScanner.Core;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddJsonOptions(this IServiceCollection services)
    {
        services.AddSingleton(new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping    // "Й" instead of "\u0419"
        });

        return services;
    }
}
