/*
 * Exception for failed HTTP calls that can also carry an ErrorResponse; that property stays null
 * unless the constructor taking an ErrorResponse is used or it is set later.
 */
using Get.Front.BrataRex.Data.Dto.HttpResponse;
using System;

namespace Get.Front.BrataRex.Exceptions {
    public class HttpCallerException : Exception {


        public HttpCallerException() : base() { }
        public HttpCallerException(string message) : base(message) { }


        public HttpCallerException(string message, ErrorResponse errorResponse) : base(message) {
            ErrorResponse = errorResponse;
        }


        public ErrorResponse ErrorResponse { get; set; }
    }
}
