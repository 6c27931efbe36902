// Stand-in for the POS front host's plug-in API (Resto.Front.Api): the static plug-in context,
// the plug-in entry interface and the host log. The in-memory host (Resto.Front.Api.Host) fills it.
using System;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ILog
    {
        void Info(string message);
        void InfoFormat(string format, object arg);
        void InfoFormat(string format, object arg0, object arg1);
        void InfoFormat(string format, object arg0, object arg1, object arg2);
        void InfoFormat(string format, params object[] args);
        void Warn(string message);
        void WarnFormat(string format, object arg);
        void WarnFormat(string format, object arg0, object arg1);
        void WarnFormat(string format, object arg0, object arg1, object arg2);
        void WarnFormat(string format, params object[] args);
        void Error(string message);
        void Error(string message, Exception exception);
        void ErrorFormat(string format, object arg);
        void ErrorFormat(string format, object arg0, object arg1);
        void ErrorFormat(string format, object arg0, object arg1, object arg2);
        void ErrorFormat(string format, params object[] args);
    }

    /// <summary>
    /// The host API's integration service has more methods than this one.
    /// </summary>
    public interface IIntegrationService
    {
        string GetConfigsDirectoryPath();
    }

    public static class PluginContext
    {
        public static IOperationService Operations { get; private set; }
        public static INotificationService Notifications { get; private set; }
        public static ILog Log { get; private set; }
        public static IIntegrationService Integration { get; private set; }

        private static Action<string> _shutdown;

        /// <summary>Asks the host to stop the plug-in, giving the reason.</summary>
        public static void Shutdown(string reason)
        {
            // With no action stored, as before Set has run, the call does nothing here.
            _shutdown?.Invoke(reason);
        }

        internal static void Set(IOperationService operations, INotificationService notifications, ILog log, IIntegrationService integration, Action<string> shutdown)
        {
            Operations = operations;
            Notifications = notifications;
            Log = log;
            Integration = integration;
            _shutdown = shutdown;
        }
    }
}
