/*
 * Prints a document on the terminal's report printer through the plugin API and returns the result
 * of the print call.
 */
using Get.Front.BrataRex.Data.Interfaces.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Print;

namespace Get.Front.BrataRex.Helpers
{
    internal class PrintHelper : IPrintHelper
    {
        public bool PrintDocument(Document document)
        {
            IPrinterQueueRef printer = PluginContext.Operations.GetReportPrinter();

            return PluginContext.Operations.Print(printer, document, true);
        }
    }
}
