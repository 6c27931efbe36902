/*
 * Defines three exception types: HttpAuthorizationException, HttpCallerException and
 * ProductWithOpenPriceException. Each adds nothing to Exception beyond a parameterless constructor
 * and a constructor that passes a message to the base class.
 */
using System;

namespace Get.Front.TalreRex.Exceptions
{
    public class HttpAuthorizationException : Exception
    {
        public HttpAuthorizationException()
        {
        }

        public HttpAuthorizationException(string message) : base(message)
        {
        }
    }

    public class HttpCallerException : Exception
    {
        public HttpCallerException()
        {
        }

        public HttpCallerException(string message) : base(message)
        {
        }
    }

    public class ProductWithOpenPriceException : Exception
    {
        public ProductWithOpenPriceException()
        {
        }

        public ProductWithOpenPriceException(string message) : base(message)
        {
        }
    }
}
