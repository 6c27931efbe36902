/*
 * Adds ILog overloads that put a bracketed source before a message. They log an exception either
 * as its message or, when the FullLog setting is on, as the full Exception.ToString text with the
 * stack trace and inner exceptions.
 */
using System;
using Get.Front.TalreRex.Data.Interfaces.Helpers;
using Get.Front.TalreRex.Services;
using Resto.Front.Api;

namespace Get.Front.TalreRex.Extensions
{
    internal static class LogExtension
    {
        internal static void Info(this ILog log, string source, string message)
        {
            log.Info("[" + source + "] - " + message);
        }

        internal static void Error(this ILog log, Exception ex, string message = "")
        {
            if (!string.IsNullOrEmpty(message))
            {
                log.Error(message);
            }

            // An AggregateException is unwrapped one level: each inner exception is logged on its
            // own, and the wrapper's own text is not logged.
            if (ex is not AggregateException aggregateException)
            {
                PrintError(log, ex);

                return;
            }

            foreach (var innerException in aggregateException.InnerExceptions)
            {
                PrintError(log, innerException);
            }
        }

        private static void PrintError(ILog log, Exception ex)
        {
            // The FullLog setting is read through ServiceFactory again for every exception
            // printed, so a change to the setting takes effect on the next log call.
            var message = ServiceFactory.GetService<ISettingsHelper>().FullLog
                ? string.Format("{0}", ex)
                : ex.Message;

            log.Error(message);
        }

        /// <summary>
        /// Unlike the overload above, this one does not unwrap AggregateException, and it puts the
        /// source before both lines, for example "[Pay] - message".
        /// </summary>
        internal static void Error(this ILog log, Exception ex, string source, string message = "")
        {
            if (!string.IsNullOrEmpty(message))
            {
                log.Error("[" + source + "] - " + message);
            }

            var settingsHelper = ServiceFactory.GetService<ISettingsHelper>();

            log.Error(settingsHelper.FullLog ? $"[{source}] - {ex}" : "[" + source + "] - " + ex.Message);
        }
    }
}
