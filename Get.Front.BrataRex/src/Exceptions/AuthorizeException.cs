/*
 * Exception type for authorization failures, carrying only an optional message.
 */
using System;

namespace Get.Front.BrataRex.Exceptions {
    public class AuthorizeException : Exception {


        public AuthorizeException() : base() { }
        public AuthorizeException(string message) : base(message) { }

    }
}
