// Stand-in for the maker's Get.Component.ExternalOperations types: the error an operation raises to answer the
// kiosk with an error code and message, and the loyalty error codes.
using System;

namespace Get.Component.ExternalOperations.Exeptions
{
    public class ExternalOperationException : Exception
    {
        public ExternalOperationException(short code, string message)
            : base(message)
        {
            Code = code;
        }

        public short Code { get; }
    }
}

namespace Get.Component.ExternalOperations.Constants
{
    public enum LoyaltyErrors : short
    {
        WrongOrder = 2001,
        WrongGuest = 2002,
        NoOrderExternalData = 2003
    }
}
