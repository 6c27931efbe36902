// Stand-in for the maker's kiosk-operations component: where the component gets the plug-in's processor from.
using System;

namespace Get.Component.KioskExternalOperations
{
    public static class ExternalOperationInstanceFactory
    {
        /// <summary>Set by the plug-in: makes an instance of the given (processor) type.</summary>
        public static Func<Type, object> CreateInstance { get; set; }
    }
}
