// Stand-in for the maker's kiosk-operations component: the attribute a processor puts on an operation it does
// not support.
using System;

namespace Get.Component.KioskExternalOperations.Attributes
{
    /// <summary>The operation is not supported: the component answers so instead of calling it.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MethodNotImplementedAttribute : Attribute
    {
    }
}
