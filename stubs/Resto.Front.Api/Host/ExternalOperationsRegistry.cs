// Stand-in for the POS front host: the registry of external (kiosk) operations that the kiosk
// component registers with the host; the host program's `extop` command calls them.
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;

namespace Resto.Front.Api.Host
{
    public static class ExternalOperationsRegistry
    {
        private static readonly Dictionary<(string service, string operation), Func<string, string>> Handlers =
            new Dictionary<(string service, string operation), Func<string, string>>();

        /// <summary>
        /// Registers one operation of a service. The handler takes the JSON request text and returns
        /// the text to print (the JSON response or "error &lt;code&gt;: &lt;message&gt;").
        /// </summary>
        public static IDisposable Register(string serviceName, string operationName, Func<string, string> handler)
        {
            var key = (serviceName, operationName);
            lock (Handlers)
            {
                Handlers[key] = handler;
            }

            return Disposable.Create(() =>
            {
                lock (Handlers)
                {
                    if (Handlers.TryGetValue(key, out var current) && current == handler)
                    {
                        Handlers.Remove(key);
                    }
                }
            });
        }

        /// <summary>Calls a registered operation; false when no such operation is registered.</summary>
        internal static bool TryCall(string serviceName, string operationName, string requestJson, out string output)
        {
            Func<string, string> handler;
            lock (Handlers)
            {
                Handlers.TryGetValue((serviceName, operationName), out handler);
            }

            output = handler?.Invoke(requestJson);
            return handler != null;
        }

        internal static void Clear()
        {
            lock (Handlers)
            {
                Handlers.Clear();
            }
        }
    }
}
