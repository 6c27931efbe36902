/*
 * Brings the external SmartScanner application to the foreground, starting it if no process with
 * its executable name is running. It checks that the configured path exists and looks up processes
 * by file name. For each process it enumerates top-level windows through EnumWindows to find a
 * visible, titled window, restores it if minimized and gives it focus. Focus is set with
 * AttachThreadInput around SetForegroundWindow and once more after a 500 ms delay.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Get.Plugin.SmartScanner.Helpers;
using Get.Plugin.SmartScanner.Interfaces;
using Resto.Front.Api;

public class WindowManagerService : IWindowManagerService
{
    /// <summary>
    /// Returning false from the callback stops EnumWindows early.
    /// </summary>
    private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

    [DllImport("user32.dll")]
    private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);
    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);
    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);
    [DllImport("user32.dll")]
    private static extern bool IsIconic(IntPtr hWnd);
    [DllImport("user32.dll")]
    private static extern bool IsWindowVisible(IntPtr hWnd);
    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);
    [DllImport("kernel32.dll")]
    private static extern uint GetCurrentThreadId();
    [DllImport("user32.dll")]
    private static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);
    
    /// <summary>
    /// ShowWindow command that restores a minimized window.
    /// </summary>
    private const int SW_RESTORE = 9;
    private string GetWindowTitle(IntPtr hWnd)
    {
        // Titles longer than 1023 characters are cut off; an untitled window yields an empty
        // string.
        StringBuilder sb = new StringBuilder(1024);
        GetWindowText(hWnd, sb, sb.Capacity);
        return sb.ToString();
    }
    
    /// <summary>
    /// Invoked without await, so RestoreWindowFromTray returns before this second focus attempt
    /// runs.
    /// </summary>
    private async Task ForceFocusAsync(IntPtr hWnd)
    {
        await Task.Delay(500);
        SetForegroundWindow(hWnd);
    }

    public bool RestoreWindowFromTray()
    {
        // A missing file is reported to the user and the log, and nothing is launched or searched.
        if (!File.Exists(PluginSettingsHelper.SmartScannerAppPath))
        {
            PluginContext.Operations.AddErrorMessage($"Файл {PluginSettingsHelper.SmartScannerAppPath} не найден", PluginConfigHelper.PluginName);
            PluginContext.Log.Error($"File {PluginSettingsHelper.SmartScannerAppPath} not found");
            return false;
        }

        // Matching is by name only: for a path ending in Scanner.exe the lookup name is Scanner,
        // whatever folder the running process came from.
        Process[] existingProcesses = 
            Process.GetProcessesByName(Path.GetFileNameWithoutExtension(PluginSettingsHelper.SmartScannerAppPath));

        // After a fresh launch, true is returned without waiting for a window to appear.
        if (existingProcesses.Length == 0)
        {
            try
            {
                Process.Start(PluginSettingsHelper.SmartScannerAppPath);
                return true;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Не удалось запустить {PluginSettingsHelper.SmartScannerAppPath}", ex);
                return false;
            }
        }

        bool windowRestored = false;
        foreach (Process existingProcess in existingProcesses)
        {
            uint targetPid = (uint)existingProcess.Id;

            // EnumWindows calls the callback synchronously, so windowRestored is set before the
            // check after this call.
            EnumWindows((hWnd, lParam) =>
            {
                GetWindowThreadProcessId(hWnd, out uint windowPid);
                if (windowPid == targetPid && IsWindowVisible(hWnd))
                {
                    var windowTitle = GetWindowTitle(hWnd);
                    // Returning true skips untitled windows and continues the enumeration.
                    if (string.IsNullOrEmpty(windowTitle))
                        return true;

                    if (IsIconic(hWnd))
                        ShowWindow(hWnd, SW_RESTORE);
                    
                    // Links this thread's input state to the target window's thread only for the
                    // SetForegroundWindow call, then detaches.
                    uint appThread = GetCurrentThreadId();
                    uint targetThread = GetWindowThreadProcessId(hWnd, out _);
                    
                    AttachThreadInput(appThread, targetThread, true);
                    SetForegroundWindow(hWnd);
                    
                    // Потом отсоединяемся
                    AttachThreadInput(appThread, targetThread, false);
                    //Костыль, без него окно, которое вифокуска, потом не срабатывает
                    ForceFocusAsync(hWnd);

                    windowRestored = true;
                    // The first matching window ends the enumeration.
                    return false;
                }
                return true;
            }, IntPtr.Zero);

            // The search stops at the first process whose window was focused.
            if (windowRestored)
                break;
        }

        // False when matching processes run but none has a visible window with a title.
        return windowRestored;
    }
}
