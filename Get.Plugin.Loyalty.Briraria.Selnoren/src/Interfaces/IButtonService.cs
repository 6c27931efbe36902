/*
 * Declares two UI actions that receive the host's view manager and receipt printer as a tuple. One
 * runs a loyalty external operation for manual testing; the other shows plugin settings.
 */
using Get.Component.KioskExternalOperations.Models.Loyalty;
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Interfaces
{
    public interface IButtonService
    {
        void RunOperationForManualTest((IViewManager viewManager, IReceiptPrinter receiptPrinter) tuple, ILoyaltyExternalOperationsProcessor externalOperations);
        void ShowPluginSettings((IViewManager viewManager, IReceiptPrinter receiptPrinter) tuple);
    }
}
