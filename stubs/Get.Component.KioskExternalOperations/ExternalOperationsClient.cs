// Stand-in for the maker's kiosk-operations component: registers the plug-in's kiosk operations with the host
// under a service name (in the stand-in host: ExternalOperationsRegistry, reached by the `extop` command).
using System.Linq;
using Get.Component.KioskExternalOperations.Handlers;
using Get.Component.KioskExternalOperations.Models.Loyalty;
using Resto.Front.Api.Host;

namespace Get.Component.KioskExternalOperations
{
    public class ExternalOperationsClient
    {
        private const string Suffix = "Operation";

        /// <summary>
        /// Registers every operation of <see cref="ILoyaltyExternalOperationsProcessor"/> under its name without the
        /// "Operation" suffix; the processor comes from <see cref="ExternalOperationInstanceFactory.CreateInstance"/>
        /// at each call. The registrations last as long as the host (the plug-in never releases them).
        /// </summary>
        public ExternalOperationsClient(string serviceName)
        {
            foreach (var operation in typeof(ILoyaltyExternalOperationsProcessor).GetMethods().Where(m => m.Name.EndsWith(Suffix)))
            {
                var name = operation.Name.Substring(0, operation.Name.Length - Suffix.Length);
                ExternalOperationsRegistry.Register(serviceName, name, json => ExternalOperationHandler.Handle(operation, name, json));
            }
        }
    }
}
