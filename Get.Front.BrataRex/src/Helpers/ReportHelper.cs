/*
 * Builds the print markup for a session report. The document has a centred heading naming the
 * configured payment type between blank lines, then a two-column table with the type name
 * left-aligned and the given sum right-aligned. PaymentProcessor.PaymentType is read directly, so
 * it must be set before this is called.
 */
using System.Xml.Linq;
using Get.Front.BrataRex.Core;
using Get.Front.BrataRex.Data.Interfaces.Helpers;
using Get.Front.BrataRex.Localization;

namespace Get.Front.BrataRex.Helpers
{
    internal class ReportHelper : IReportHelper
    {
        public XElement GetReportDocument(decimal paymentSum)
        {
            XElement document = new XElement("doc");
            document.Add(new XElement("np"));//skip line impulse
            document.Add(new XElement("center",
                new XElement("f1", string.Format(UIResources.CafeSessionReportData, PaymentProcessor.PaymentType.Name)))
            );
            document.Add(new XElement("np"));//skip line impulse

            XElement table = new XElement("table");
            XElement caption = new XElement("columns");
            XElement values = new XElement("cells");

            caption.Add(new XElement("column", new XAttribute("align", "left")));
            caption.Add(new XElement("column", new XAttribute("align", "right"), new XAttribute("autowidth", "")));

            table.Add(caption);
            values.Add(new XElement("ct",
                new XElement("f0", PaymentProcessor.PaymentType.Name)));
            values.Add(new XElement("ct",
                new XElement("f0", $"={paymentSum}")));

            table.Add(values);
            document.Add(table);

            document.Add(new XElement("np"));

            return document;
        }
    }
}
