using System.Xml.Linq;

namespace Get.Front.BrataRex.Data.Interfaces.Helpers
{
    public interface IReportHelper
    {
        /// <summary>
        /// The bonus payments report for the given sum.
        /// </summary>
        XElement GetReportDocument(decimal paymentSum);
    }
}
