using Resto.Front.Api.Data.Print;

namespace Get.Front.BrataRex.Data.Interfaces.Helpers
{
    public interface IPrintHelper
    {
        /// <summary>
        /// Prints to the report printer.
        /// </summary>
        bool PrintDocument(Document document);
    }
}
