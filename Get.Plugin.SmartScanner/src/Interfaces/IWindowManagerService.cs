/*
 * Declares restoring the window from the tray, returning a bool.
 */
namespace Get.Plugin.SmartScanner.Interfaces
{
    public interface IWindowManagerService
    {
        bool RestoreWindowFromTray();
    }
}
