/*
 * Adapts the front API's ILog to the plugin's ILoggerService by forwarding each Info, Warn and
 * Error call, plain or with a format string, unchanged to the ILog received in the constructor. It
 * adds no prefix, level filter or formatting of its own, so every log line looks exactly as the
 * caller built it.
 */
using System;
using Get.Front.TalreRex.Data.Interfaces.Services;
using Resto.Front.Api;

namespace Get.Front.TalreRex.Services
{
    /// <summary>
    ///     Сервис для выгрузки логов.
    /// </summary>
    internal class LogService : ILoggerService
    {
        /// <summary>
        ///     Поля для обращения к интерфейсу.
        /// </summary>
        private ILog _log;

        /// <summary>
        ///     Конструктор класса <see cref="ILoggerService" />.
        /// </summary>
        /// <param name="log">Зависимость интерфейса.</param>
        public LogService(ILog log)
        {
            // Every method forwards to this instance, so a null ILog would fail only at the first
            // log call, not here.
            _log = log;
        }

        /// <inheritdoc />
        public void Info(string message)
        {
            _log.Info(message);
        }

        /// <inheritdoc />
        public void InfoFormat(string format, object arg)
        {
            _log.InfoFormat(format, arg);
        }

        /// <inheritdoc />
        public void InfoFormat(string format, object arg0, object arg1)
        {
            _log.InfoFormat(format, arg0, arg1);
        }

        /// <inheritdoc />
        public void InfoFormat(string format, object arg0, object arg1, object arg2)
        {
            _log.InfoFormat(format, arg0, arg1, arg2);
        }

        /// <inheritdoc />
        public void InfoFormat(string format, params object[] args)
        {
            _log.InfoFormat(format, args);
        }

        /// <inheritdoc />
        public void Warn(string message)
        {
            _log.Warn(message);
        }

        /// <inheritdoc />
        public void WarnFormat(string format, object arg)
        {
            _log.WarnFormat(format, arg);
        }

        /// <inheritdoc />
        public void WarnFormat(string format, object arg0, object arg1)
        {
            _log.WarnFormat(format, arg0, arg1);
        }

        /// <inheritdoc />
        public void WarnFormat(string format, object arg0, object arg1, object arg2)
        {
            _log.WarnFormat(format, arg0, arg1, arg2);
        }

        /// <inheritdoc />
        public void WarnFormat(string format, params object[] args)
        {
            _log.WarnFormat(format, args);
        }

        /// <inheritdoc />
        public void Error(string message)
        {
            _log.Error(message);
        }

        /// <inheritdoc />
        public void Error(string message, Exception exception)
        {
            // The message comes first and the exception second, in the same order this method
            // receives them.
            _log.Error(message, exception);
        }

        /// <inheritdoc />
        public void ErrorFormat(string format, object arg)
        {
            _log.ErrorFormat(format, arg);
        }

        /// <inheritdoc />
        public void ErrorFormat(string format, object arg0, object arg1)
        {
            _log.ErrorFormat(format, arg0, arg1);
        }

        /// <inheritdoc />
        public void ErrorFormat(string format, object arg0, object arg1, object arg2)
        {
            _log.ErrorFormat(format, arg0, arg1, arg2);
        }

        /// <inheritdoc />
        public void ErrorFormat(string format, params object[] args)
        {
            // The argument array is forwarded as received, and the ILog implementation fills the
            // placeholders in format from it.
            _log.ErrorFormat(format, args);
        }
    }
}
