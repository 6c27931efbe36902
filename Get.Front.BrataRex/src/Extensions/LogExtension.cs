/*
 * Extension methods on ILog that prefix messages with a bracketed source. They log exceptions
 * either in full or by message alone, per the FullLog setting read at each call.
 */
using Get.Front.BrataRex.Data.Interfaces.Helpers;
using Get.Front.BrataRex.Helpers;
using Resto.Front.Api;
using Get.Front.BrataRex.Services;
using Resto.Front.Api.UI;
using System;

namespace Get.Front.BrataRex.Extensions {
    internal static class LogExtension {

        internal static void Info(this ILog log, string source, string message) {
            // E.g. source "Print" and message "done" log "[Print] - done".
            log.Info($"[{source}] - {message}");
        }


        /// <summary>
        /// A call with one string, such as Error(ex, "text"), binds to this overload because it
        /// needs no default value, so the string is logged as the message, not as a source.
        /// </summary>
        internal static void Error(this ILog log, Exception ex, string message = "") {
            // если передано сообщение, логируем его
            if (!string.IsNullOrEmpty(message)) {
                log.Error(message);
            }

            // если ошибка завернута в общую ошибку, выводим все внутренние ошибки
            if (ex is AggregateException exceptionList) {
                // логируем ошибки
                foreach (var item in exceptionList.InnerExceptions) {
                    PrintError(log, item);
                }
            } else {
                PrintError(log, ex);
            }
        }


        private static void PrintError(ILog log, Exception ex) {
            bool fullLogMode = ServiceFactory.GetService<ISettingsHelper>().FullLog;

            if (fullLogMode) {
                log.Error($"{ex}");
            } else {
                log.Error($"{ex.Message}");
            }
        }


        internal static void Error(this ILog log, Exception ex, string source, string message = "") {
            // если передано сообщение, логируем его
            if (!string.IsNullOrEmpty(message)) {
                log.Error($"[{source}] - {message}");
            }

            var fullLogMode = ServiceFactory.GetService<ISettingsHelper>().FullLog;

            log.Error(fullLogMode ? $"[{source}] - {ex}" : $"[{source}] - {ex.Message}");
        }


    }
}
