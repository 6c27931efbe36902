// Stand-in for the POS front host: turns a printable document's markup into plain text lines,
// the way the host's printers would lay it out on paper.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Resto.Front.Api.Data.Print;

namespace Resto.Front.Api.Host
{
    internal static class DocumentText
    {
        public static List<string> Render(Document document)
        {
            var lines = new List<string>();
            if (document?.Markup != null)
            {
                Render(document.Markup, lines);
            }

            return lines;
        }

        /// <summary>
        /// Only np, br and table get a layout of their own here. Any other tag gives just its text,
        /// so formatting that the host's printers apply is dropped.
        /// </summary>
        private static void Render(XElement element, List<string> lines)
        {
            switch (element.Name.LocalName)
            {
                case "np":
                case "br":
                    lines.Add(string.Empty);
                    return;
                case "table":
                    RenderTable(element, lines);
                    return;
            }

            if (!element.HasElements)
            {
                lines.Add(element.Value);
                return;
            }

            foreach (var node in element.Nodes())
            {
                if (node is XElement child)
                {
                    Render(child, lines);
                }
                else if (node is XText text && !string.IsNullOrWhiteSpace(text.Value))
                {
                    lines.Add(text.Value.Trim());
                }
            }
        }

        private static void RenderTable(XElement table, List<string> lines)
        {
            var columns = table.Element("columns")?.Elements().Count() ?? 1;
            var cells = (table.Element("cells")?.Elements() ?? Enumerable.Empty<XElement>()).Select(c => c.Value).ToList();
            for (var i = 0; i < cells.Count; i += columns)
            {
                lines.Add(string.Join("  ", cells.Skip(i).Take(columns)));
            }
        }
    }
}
