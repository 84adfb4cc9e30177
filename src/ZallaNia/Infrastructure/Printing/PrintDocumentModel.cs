/*
 * Printer-independent document: an ordered list of text lines, each optionally emphasized, plus
 * the target printer name and a title.
 */
using System.Collections.Generic;

namespace ZallaNia.Infrastructure.Printing
{
    public sealed class PrintLine
    {
        public string Text { get; set; }
        public bool Emphasize { get; set; }
    }

    public sealed class PrintDocumentModel
    {
        public string PrinterName { get; set; }
        public string DocumentTitle { get; set; }
        public List<PrintLine> Lines { get; } = new();
    }
}
