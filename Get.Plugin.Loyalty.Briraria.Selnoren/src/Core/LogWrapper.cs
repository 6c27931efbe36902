/*
 * Decorates the host's ILog so each message or format string is prefixed with the calling class
 * and method. For example, an error from ConfigureBaseAddress becomes
 * "[Get.Plugin.Loyalty.Briraria.Selnoren.Core.DependencyInjectionContainer.ConfigureBaseAddress]
 * Invalid BaseAddress...". Each public method gets the prefix from GetCallerContext and forwards
 * to the same-named method of the wrapped log. Only the text gets the prefix; the arguments pass
 * through untouched, so placeholders still match.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Resto.Front.Api;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Core
{
    public class LogWrapper : ILog
    {
        /// <summary>
        /// In the container this is PluginContext.Log.
        /// </summary>
        private readonly ILog _innerLog;

        public LogWrapper(ILog innerLog)
        {
            _innerLog = innerLog;
        }

        public void Info(string message)
        {
            string context = GetCallerContext();
            _innerLog.Info($"{context} {message}");
        }

        /// <summary>
        /// InfoFormat("Order {0}", id) forwards "[Ns.Class.Method] Order {0}" with id unchanged.
        /// </summary>
        public void InfoFormat(string format, object arg)
        {
            string context = GetCallerContext();
            _innerLog.InfoFormat($"{context} {format}", arg);
        }

        public void InfoFormat(string format, object arg0, object arg1)
        {
            string context = GetCallerContext();
            _innerLog.InfoFormat($"{context} {format}", arg0, arg1);
        }

        public void InfoFormat(string format, object arg0, object arg1, object arg2)
        {
            string context = GetCallerContext();
            _innerLog.InfoFormat($"{context} {format}", arg0, arg1, arg2);
        }

        /// <summary>
        /// The array is handed on as the params array itself, so its elements stay separate format
        /// arguments.
        /// </summary>
        public void InfoFormat(string format, params object[] args)
        {
            string context = GetCallerContext();
            _innerLog.InfoFormat($"{context} {format}", args);
        }

        public void Warn(string message)
        {
            string context = GetCallerContext();
            _innerLog.Warn($"{context} {message}");
        }

        public void WarnFormat(string format, object arg)
        {
            string context = GetCallerContext();
            _innerLog.WarnFormat($"{context} {format}", arg);
        }

        public void WarnFormat(string format, object arg0, object arg1)
        {
            string context = GetCallerContext();
            _innerLog.WarnFormat($"{context} {format}", arg0, arg1);
        }

        public void WarnFormat(string format, object arg0, object arg1, object arg2)
        {
            string context = GetCallerContext();
            _innerLog.WarnFormat($"{context} {format}", arg0, arg1, arg2);
        }

        public void WarnFormat(string format, params object[] args)
        {
            string context = GetCallerContext();
            _innerLog.WarnFormat($"{context} {format}", args);
        }

        public void Error(string message)
        {
            string context = GetCallerContext();
            _innerLog.Error($"{context} {message}");
        }

        public void ErrorFormat(string format, object arg)
        {
            string context = GetCallerContext();
            _innerLog.ErrorFormat($"{context} {format}", arg);
        }

        public void ErrorFormat(string format, object arg0, object arg1)
        {
            string context = GetCallerContext();
            _innerLog.ErrorFormat($"{context} {format}", arg0, arg1);
        }

        public void ErrorFormat(string format, object arg0, object arg1, object arg2)
        {
            string context = GetCallerContext();
            _innerLog.ErrorFormat($"{context} {format}", arg0, arg1, arg2);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            string context = GetCallerContext();
            _innerLog.ErrorFormat($"{context} {format}", args);
        }

        /// <summary>
        /// The exception goes separately, so the inner log records it in full rather than as text
        /// in the message.
        /// </summary>
        public void Error(string message, Exception exception)
        {
            string context = GetCallerContext();
            _innerLog.Error($"{context} {message}", exception);
        }

        /// <summary>
        /// Skipping two frames drops GetCallerContext and the public LogWrapper method, leaving the
        /// code that called the wrapper at frame 0. Every public method must therefore call this
        /// directly. Routing one overload through another adds a frame and would report a
        /// LogWrapper method as the caller. Passing false skips file and line lookup.
        /// </summary>
        private string GetCallerContext()
        {
            var stackTrace = new StackTrace(2, false);
            var frame = stackTrace.GetFrame(0);
            // The frame is null when the stack has too few frames; the fixed fallback text is used
            // then.
            if (frame?.GetMethod() != null)
            {
                MethodBase method = frame.GetMethod();
                // DeclaringType can be null for methods outside a type, giving "Unknown".
                string callerClassName = method.DeclaringType?.FullName ?? "Unknown";
                string callerMethodName = method.Name;
                return $"[{callerClassName}.{callerMethodName}]";
            }
            return "[Unknown.Unknown.Unknown]";
        }
    }
}
