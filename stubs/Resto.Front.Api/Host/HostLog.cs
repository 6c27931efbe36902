// Stand-in for the POS front host: the plug-in log. Lines go to a file in the logs folder;
// errors also go to Console.Error.
using System;
using System.Globalization;
using System.IO;

namespace Resto.Front.Api.Host
{
    internal sealed class HostLog : ILog
    {
        private readonly object _sync = new object();
        private readonly string _directory;
        private string _path;

        public HostLog(string logsDirectory, string name)
        {
            _directory = logsDirectory;
            Directory.CreateDirectory(logsDirectory);
            SetName(name);
        }

        /// <summary>Names the log file after the plug-in (logs/&lt;name&gt;.log).</summary>
        public void SetName(string name)
        {
            _path = Path.Combine(_directory, name + ".log");
        }

        public void Info(string message) => Write("INFO", message);
        public void InfoFormat(string format, object arg) => Write("INFO", string.Format(format, arg));
        public void InfoFormat(string format, object arg0, object arg1) => Write("INFO", string.Format(format, arg0, arg1));
        public void InfoFormat(string format, object arg0, object arg1, object arg2) => Write("INFO", string.Format(format, arg0, arg1, arg2));
        public void InfoFormat(string format, params object[] args) => Write("INFO", string.Format(format, args));
        public void Warn(string message) => Write("WARN", message);
        public void WarnFormat(string format, object arg) => Write("WARN", string.Format(format, arg));
        public void WarnFormat(string format, object arg0, object arg1) => Write("WARN", string.Format(format, arg0, arg1));
        public void WarnFormat(string format, object arg0, object arg1, object arg2) => Write("WARN", string.Format(format, arg0, arg1, arg2));
        public void WarnFormat(string format, params object[] args) => Write("WARN", string.Format(format, args));
        public void Error(string message) => Write("ERROR", message);
        public void Error(string message, Exception exception) => Write("ERROR", message + Environment.NewLine + exception);
        public void ErrorFormat(string format, object arg) => Write("ERROR", string.Format(format, arg));
        public void ErrorFormat(string format, object arg0, object arg1) => Write("ERROR", string.Format(format, arg0, arg1));
        public void ErrorFormat(string format, object arg0, object arg1, object arg2) => Write("ERROR", string.Format(format, arg0, arg1, arg2));
        public void ErrorFormat(string format, params object[] args) => Write("ERROR", string.Format(format, args));

        private void Write(string level, string message)
        {
            var line = $"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)} {level} {message}";
            lock (_sync)
            {
                File.AppendAllText(_path, line + Environment.NewLine);
            }

            if (level == "ERROR")
            {
                Console.Error.WriteLine($"[log error] {message}");
            }
        }
    }
}
