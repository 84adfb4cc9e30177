/*
 * Declares one Print operation that hands a print document model to a point-of-sale printer
 * implementation.
 */
using ZallaNia.Models;

namespace ZallaNia.Infrastructure.Printing
{
    public interface IPosPrinter
    {
        void Print(PrintDocumentModel document);
    }
}
