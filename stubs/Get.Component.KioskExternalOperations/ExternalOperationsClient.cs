// Stand-in for the maker's kiosk-operations component: registers the plug-in's kiosk operations with the host
// under a service name (in the stand-in host: ExternalOperationsRegistry, reached by the `extop` command).
using System;
using System.Collections.Generic;
using System.Linq;
using Get.Component.KioskExternalOperations.Handlers;
using Get.Component.KioskExternalOperations.Models.Loyalty;
using Resto.Front.Api.Host;

namespace Get.Component.KioskExternalOperations
{
    public class ExternalOperationsClient : IDisposable
    {
        private const string Suffix = "Operation";
        private readonly List<IDisposable> _registrations;

        /// <summary>
        /// Registers every operation of <see cref="ILoyaltyExternalOperationsProcessor"/> under its name without the
        /// "Operation" suffix; the processor comes from <see cref="ExternalOperationInstanceFactory.CreateInstance"/>
        /// at each call.
        /// </summary>
        public ExternalOperationsClient(string serviceName)
        {
            _registrations = typeof(ILoyaltyExternalOperationsProcessor).GetMethods()
                .Where(m => m.Name.EndsWith(Suffix))
                .Select(m => ExternalOperationsRegistry.Register(
                    serviceName,
                    m.Name.Substring(0, m.Name.Length - Suffix.Length),
                    new ExternalOperationHandler(typeof(ILoyaltyExternalOperationsProcessor), m).Handle))
                .ToList();
        }

        public void Dispose() => _registrations.ForEach(r => r.Dispose());
    }
}
