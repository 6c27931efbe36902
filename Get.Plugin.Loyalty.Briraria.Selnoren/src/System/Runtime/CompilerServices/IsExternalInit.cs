/*
 * Supplies this type so the compiler accepts init-only setters and records.
 */
namespace System.Runtime.CompilerServices
{
    internal class IsExternalInit
    {
    }
}
