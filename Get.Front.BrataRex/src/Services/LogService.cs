/*
 * Adapts the front API's ILog to the plugin's ILoggerService and also implements ILog itself. Each
 * method here passes its arguments unchanged to the wrapped logger, so formatting and output stay
 * with that logger.
 */
using System;
using Get.Front.BrataRex.Data.Interfaces.Services;
using Resto.Front.Api;

namespace Get.Front.BrataRex.Services
{
    class LogService : ILoggerService, ILog
    {
        private readonly ILog _log;
        public LogService(ILog log)
        {
            // A null logger fails at construction with ArgumentNullException rather than at the
            // first log call.
            _log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public void Info(string message)
        {
            _log.Info(message);
        }

        public void InfoFormat(string format, object arg)
        {
            _log.InfoFormat(format, arg);
        }

        /// <summary>
        /// The fixed-arity overloads match ILog's own and pass arguments straight through. The
        /// params overload covers longer argument lists.
        /// </summary>
        public void InfoFormat(string format, object arg0, object arg1)
        {
            _log.InfoFormat(format, arg0, arg1);
        }

        public void InfoFormat(string format, object arg0, object arg1, object arg2)
        {
            _log.InfoFormat(format, arg0, arg1, arg2);
        }

        public void InfoFormat(string format, params object[] args)
        {
            _log.InfoFormat(format, args);
        }

        /// <summary>
        /// ConfigService's per-parameter change messages reach the underlying log through this
        /// method.
        /// </summary>
        public void Warn(string message)
        {
            _log.Warn(message);
        }

        public void WarnFormat(string format, object arg)
        {
            _log.WarnFormat(format, arg);
        }

        public void WarnFormat(string format, object arg0, object arg1)
        {
             _log.WarnFormat(format, arg0, arg1);
        }

        public void WarnFormat(string format, object arg0, object arg1, object arg2)
        {
            _log.WarnFormat(format, arg0, arg1, arg2);
        }

        public void WarnFormat(string format, params object[] args)
        {
            _log.WarnFormat(format, args);
        }

        public void Error(string message)
        {
            _log.Error(message);
        }

        /// <summary>
        /// Keeps ILog's argument order for this overload: the message first, then the exception.
        /// </summary>
        public void Error(string message, Exception exception)
        {
            _log.Error(message, exception);
        }

        public void ErrorFormat(string format, object arg)
        {
            _log.ErrorFormat(format, arg);
        }

        public void ErrorFormat(string format, object arg0, object arg1)
        {
            _log.ErrorFormat(format, arg0, arg1);
        }

        public void ErrorFormat(string format, object arg0, object arg1, object arg2)
        {
            _log.ErrorFormat(format, arg0, arg1, arg2);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            _log.ErrorFormat(format, args);
        }
    }
}
