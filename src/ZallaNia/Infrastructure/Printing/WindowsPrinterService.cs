/*
 * Prints a PrintDocumentModel through System.Drawing printing, drawing each line as monospace
 * text. A blank printer name leaves the system's default printer selected.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;

namespace ZallaNia.Infrastructure.Printing
{
    public sealed class WindowsPrinterService : IPosPrinter
    {
        public void Print(PrintDocumentModel document)
        {
            if (document is null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            // The spooler name falls back to "ZallaNia" when no title is given.
            var printDocument = new PrintDocument
            {
                DocumentName = document.DocumentTitle ?? "ZallaNia"
            };

            if (!string.IsNullOrWhiteSpace(document.PrinterName))
            {
                printDocument.PrinterSettings.PrinterName = document.PrinterName;
            }

            // Lines start at x=8, y=12. Emphasized lines use 10-point bold and advance 24; other
            // lines use 9-point regular and advance 18. For example, three plain lines leave y at
            // 66.
            printDocument.PrintPage += (_, ev) =>
            {
                int y = 12;
                foreach (var line in document.Lines)
                {
                    // A new font is created for each line and disposed at the end of that
                    // iteration by the using declaration.
                    using var font = new Font(FontFamily.GenericMonospace, line.Emphasize ? 10f : 9f, line.Emphasize ? FontStyle.Bold : FontStyle.Regular);
                    ev.Graphics!.DrawString(line.Text ?? string.Empty, font, Brushes.Black, 8, y);
                    y += line.Emphasize ? 24 : 18;
                }
            };

            printDocument.Print();
        }
    }
}
