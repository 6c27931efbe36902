/*
 * Builds one Microsoft.Extensions.DependencyInjection provider, keeps it in a static field, and
 * wraps the platform log so each entry names its caller. Initialize registers the log wrapper, the
 * shared JSON options and every service as a singleton. The two HTTP clients are built from
 * PluginSettingsHelper's addresses and key. ResolveService hands out instances and Dispose
 * releases them. Initialize must run before any resolution, including the one inside
 * ProductDtoBase's constructor. Singletons are created on first resolution, so settings are read
 * at that moment.
 */
using Get.Plugin.SmartScanner.Helpers;
using Get.Plugin.SmartScanner.Interfaces;
using Get.Plugin.SmartScanner.Services;
using Microsoft.Extensions.DependencyInjection;
using Resto.Front.Api;
using Resto.Front.Api.Devices;
using System;
using System.Net.Http;
using System.Text.Json;

namespace Get.Plugin.SmartScanner.Core
{
    /// <summary>
    /// Forwards every call to the wrapped log, with a bracketed caller prefix put in front of the
    /// message or format string. The arguments are passed on untouched.
    /// </summary>
    public class LogWrapper : ILog
    {
        private readonly ILog _innerLog;
        public LogWrapper(ILog innerLog)
        {
            _innerLog = innerLog;
        }
        /// <summary>
        /// Each method looks up its caller directly in its own body because GetCallerContext skips
        /// a fixed two frames. Routing the lookup through another helper would shift the frame and
        /// report the wrong method.
        /// </summary>
        public void Info(string message)
        {
            var context = GetCallerContext();
            _innerLog.Info($"{context} {message}");
        }
        /// <summary>
        /// The prefix goes into the format string, not the arguments, so placeholders keep their
        /// positions. For example, InfoFormat("sent {0}", 5) called from Ns.Foo.Bar logs
        /// "[Ns.Foo.Bar] sent 5".
        /// </summary>
        public void InfoFormat(string format, object arg)
        {
            var context = GetCallerContext();
            _innerLog.InfoFormat($"{context} {format}", arg);
        }
        public void InfoFormat(string format, object arg0, object arg1)
        {
            var context = GetCallerContext();
            _innerLog.InfoFormat($"{context} {format}", arg0, arg1);
        }
        public void InfoFormat(string format, object arg0, object arg1, object arg2)
        {
            var context = GetCallerContext();
            _innerLog.InfoFormat($"{context} {format}", arg0, arg1, arg2);
        }
        public void InfoFormat(string format, params object[] args)
        {
            var context = GetCallerContext();
            _innerLog.InfoFormat($"{context} {format}", args);
        }
        public void Warn(string message)
        {
            var context = GetCallerContext();
            _innerLog.Warn($"{context} {message}");
        }
        public void WarnFormat(string format, object arg)
        {
            var context = GetCallerContext();
            _innerLog.WarnFormat($"{context} {format}", arg);
        }
        public void WarnFormat(string format, object arg0, object arg1)
        {
            var context = GetCallerContext();
            _innerLog.WarnFormat($"{context} {format}", arg0, arg1);
        }
        public void WarnFormat(string format, object arg0, object arg1, object arg2)
        {
            var context = GetCallerContext();
            _innerLog.WarnFormat($"{context} {format}", arg0, arg1, arg2);
        }
        public void WarnFormat(string format, params object[] args)
        {
            var context = GetCallerContext();
            _innerLog.WarnFormat($"{context} {format}", args);
        }
        public void Error(string message)
        {
            var context = GetCallerContext();
            _innerLog.Error($"{context} {message}");
        }
        public void ErrorFormat(string format, object arg)
        {
            var context = GetCallerContext();
            _innerLog.ErrorFormat($"{context} {format}", arg);
        }
        public void ErrorFormat(string format, object arg0, object arg1)
        {
            var context = GetCallerContext();
            _innerLog.ErrorFormat($"{context} {format}", arg0, arg1);
        }
        public void ErrorFormat(string format, object arg0, object arg1, object arg2)
        {
            var context = GetCallerContext();
            _innerLog.ErrorFormat($"{context} {format}", arg0, arg1, arg2);
        }
        public void ErrorFormat(string format, params object[] args)
        {
            var context = GetCallerContext();
            _innerLog.ErrorFormat($"{context} {format}", args);
        }
        /// <summary>
        /// This is the only overload that carries an exception, which reaches the inner log
        /// unchanged beside the prefixed message.
        /// </summary>
        public void Error(string message, Exception exception)
        {
            var context = GetCallerContext();
            _innerLog.Error($"{context} {message}", exception);
        }
        private string GetCallerContext()
        {
            // Skipping two frames drops GetCallerContext and the wrapper method, so frame 0 is
            // whoever called the wrapper. Passing false skips file and line lookup. The result has
            // the form "[Namespace.Type.Method]".
            var stackTrace = new System.Diagnostics.StackTrace(2, false);
            var frame = stackTrace.GetFrame(0);
            if (frame?.GetMethod() != null)
            {
                var method = frame.GetMethod();
                var className = method.DeclaringType?.FullName ?? "Unknown";
                var methodName = method.Name;
                return $"[{className}.{methodName}]";
            }
            // Reached when the stack is too short or the frame has no method. This fallback has
            // three parts, unlike the two-part normal form.
            return "[Unknown.Unknown.Unknown]";
        }
    }

    /// <summary>
    /// Nothing here synchronizes access to the field, so resolving from other threads relies on
    /// Initialize having finished first.
    /// </summary>
    public static class DependencyInjectionContainer
    {
        private static IServiceProvider _serviceProvider;

        /// <summary>
        /// Each call builds a fresh collection and provider and overwrites the field.
        /// </summary>
        public static void Initialize()
        {
            var services = new ServiceCollection();

            // PluginContext.Log must be available when ILog is first resolved; every consumer then
            // shares this one wrapper.
            services.AddSingleton<ILog>(_ => new LogWrapper(PluginContext.Log));
            services.AddJsonOptions();
            services.AddSingleton<IConfigService, ConfigService>();
            services.AddSingleton<IApiClient, ApiClient>(sp =>
            {
                var logger = sp.GetRequiredService<ILog>();
                var jsonOptions = sp.GetRequiredService<JsonSerializerOptions>();

                var baseAddressString = PluginSettingsHelper.BaseAddress;
                Uri baseUri = null;
                // An empty or whitespace address leaves baseUri null without marking the config
                // invalid. Only a malformed address clears IsConfigValid.
                if (!string.IsNullOrWhiteSpace(baseAddressString))
                {
                    try
                    {
                        // A trailing slash is appended so ApiEndpoints paths land after the last
                        // segment. A base ending in /api keeps /api with the slash, while without
                        // it the api segment would be replaced.
                        baseUri = new Uri(baseAddressString.EndsWith("/") ? baseAddressString : baseAddressString + "/");
                    }
                    catch (UriFormatException ex)
                    {
                        // A bad address does not stop construction: the error is logged and the
                        // client is still built with a null base address.
                        PluginSettingsHelper.IsConfigValid = false;
                        logger.Error($"Invalid BaseAddress format: '{baseAddressString}'. ApiClient will not work.", ex);
                    }
                }

                // Requests running past 30 seconds are cancelled.
                var httpClient = new HttpClient
                {
                    BaseAddress = baseUri,
                    Timeout = TimeSpan.FromSeconds(30)
                };

                // The header is set only here, once per provider, so a later ApiKey change is not
                // picked up by this factory.
                if (!string.IsNullOrEmpty(PluginSettingsHelper.ApiKey))
                {
                    httpClient.DefaultRequestHeaders.Add("X-Authorization", PluginSettingsHelper.ApiKey);
                }

                return new ApiClient(httpClient, logger, jsonOptions);
            });
            // Uses the same address handling as above but reads BaseAddressServerApi and adds no
            // authorization header.
            services.AddSingleton<IApiClientiikoServer, ApiClientiikoServer>(sp =>
            {
                var logger = sp.GetRequiredService<ILog>();
                var jsonOptions = sp.GetRequiredService<JsonSerializerOptions>();

                var baseAddressString = PluginSettingsHelper.BaseAddressServerApi;
                Uri baseUri = null;
                if (!string.IsNullOrWhiteSpace(baseAddressString))
                {
                    try
                    {
                        baseUri = new Uri(baseAddressString.EndsWith("/") ? baseAddressString : baseAddressString + "/");
                    }
                    catch (UriFormatException ex)
                    {
                        PluginSettingsHelper.IsConfigValid = false;
                        logger.Error($"Invalid BaseAddress format: '{baseAddressString}'. ApiClient will not work.", ex);
                    }
                }

                var httpClient = new HttpClient
                {
                    BaseAddress = baseUri,
                    Timeout = TimeSpan.FromSeconds(30)
                };

                return new ApiClientiikoServer(httpClient, logger, jsonOptions);
            });
            services.AddSingleton<IButtonService, ButtonService>();
            services.AddSingleton<IPluginServicesInitializer, PluginServicesInitializer>();
            services.AddSingleton<IWindowManagerService, WindowManagerService>();
            services.AddSingleton<IMenuSyncService, MenuSyncService>();
            services.AddSingleton<IReceiptSyncService, ReceiptSyncService>();
            services.AddSingleton<IChequeTaskProcessor, ChequeTaskProcessor>();

            _serviceProvider = services.BuildServiceProvider();
        }

        /// <summary>
        /// Throws instead of returning null, both before Initialize and when resolution yields
        /// nothing, so callers need no null check.
        /// </summary>
        public static T ResolveService<T>()
        {
            if (_serviceProvider == null)
            {
                throw new InvalidOperationException("DI container has not been initialized. Call DIContainer.Initialize before using it.");
            }

            var service = Resto.Front.Api.Extensions.ServiceProviderExtensions.GetService<T>(_serviceProvider);
            if (service == null)
            {
                throw new InvalidOperationException($"Service {typeof(T).Name} not registered");
            }

            return service;
        }

        /// <summary>
        /// Disposing the provider also disposes the disposable singletons it created, such as both
        /// API clients. The field is not cleared, so a later ResolveService still passes its null
        /// check.
        /// </summary>
        public static void Dispose()
        {
            (_serviceProvider as IDisposable)?.Dispose();
        }
    }
}
