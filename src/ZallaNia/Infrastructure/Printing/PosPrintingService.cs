/*
 * Turns an order into line-based print documents for the receipt printer and the kitchen printer,
 * and hands each one to the injected IPosPrinter. Both methods fill a PrintDocumentModel in a
 * fixed order: a header, then for each item its line followed by its modifiers and note. The
 * receipt then adds totals, the last payment, a trial notice and the footer. Printer names come
 * from AppSettings, and the kitchen ticket leaves out all prices.
 */
using System.Linq;
using ZallaNia.Models;

namespace ZallaNia.Infrastructure.Printing
{
    public sealed class PosPrintingService
    {
        private readonly IPosPrinter _printer;

        public PosPrintingService(IPosPrinter printer)
        {
            _printer = printer;
        }

        /// <summary>
        /// Receipt lines appear in the order they are added; isTrial inserts an emphasized notice
        /// after the payment line and before the footer.
        /// </summary>
        public void PrintReceipt(OrderAggregate order, AppSettings settings, bool isTrial)
        {
            var document = new PrintDocumentModel
            {
                PrinterName = settings.ReceiptPrinterName,
                DocumentTitle = "Receipt"
            };

            document.Lines.Add(new PrintLine { Text = "ZallaNia", Emphasize = true });
            document.Lines.Add(new PrintLine { Text = $"Order: {order.Order.OrderNumber}" });
            document.Lines.Add(new PrintLine { Text = $"Type: {order.Order.OrderType}" });
            document.Lines.Add(new PrintLine { Text = $"Closed: {order.Order.ClosedUtc}" });
            document.Lines.Add(new PrintLine { Text = string.Empty });

            foreach (var item in order.Items)
            {
                // Amounts use the "0.00" format after a literal dollar sign, so a LineTotal of
                // 12.5 prints as "$12.50"; the decimal separator follows the current culture.
                document.Lines.Add(new PrintLine { Text = $"{item.Item.Quantity}x {item.Item.MenuItemName} ${item.Item.LineTotal:0.00}" });
                foreach (var modifier in item.Modifiers)
                {
                    // Price adjustments print as stored, so a discount of -1 appears as "$-1.00".
                    document.Lines.Add(new PrintLine { Text = $"   + {modifier.ModifierName} ${modifier.PriceAdjustment:0.00}" });
                }

                if (!string.IsNullOrWhiteSpace(item.Item.Note))
                {
                    document.Lines.Add(new PrintLine { Text = $"   Note: {item.Item.Note}" });
                }
            }

            document.Lines.Add(new PrintLine { Text = string.Empty });
            document.Lines.Add(new PrintLine { Text = $"Subtotal: ${order.Order.Subtotal:0.00}" });
            document.Lines.Add(new PrintLine { Text = $"Tax: ${order.Order.TaxAmount:0.00}" });
            document.Lines.Add(new PrintLine { Text = $"Total: ${order.Order.Total:0.00}", Emphasize = true });

            // Only the last entry in Payments is printed, so with split payments the earlier types
            // are not named; with no payments the line is skipped.
            var payment = order.Payments.LastOrDefault();
            if (payment is not null)
            {
                document.Lines.Add(new PrintLine { Text = $"Payment: {payment.PaymentType}" });
            }

            if (isTrial)
            {
                document.Lines.Add(new PrintLine { Text = "TRIAL VERSION", Emphasize = true });
            }

            if (!string.IsNullOrWhiteSpace(settings.ReceiptFooter))
            {
                document.Lines.Add(new PrintLine { Text = settings.ReceiptFooter });
            }

            // Exceptions from the printer are not caught here and reach the caller.
            _printer.Print(document);
        }

        public void PrintKitchenTicket(OrderAggregate order, AppSettings settings)
        {
            var document = new PrintDocumentModel
            {
                PrinterName = settings.KitchenPrinterName,
                DocumentTitle = "Kitchen Ticket"
            };

            document.Lines.Add(new PrintLine { Text = "Kitchen Ticket", Emphasize = true });
            // The order number and every item line are emphasized so they stand out on the kitchen
            // ticket.
            document.Lines.Add(new PrintLine { Text = $"Order: {order.Order.OrderNumber}", Emphasize = true });
            document.Lines.Add(new PrintLine { Text = $"Type: {order.Order.OrderType}" });
            // The table line appears only when the order has a table id, and it prints the numeric
            // id rather than a table name.
            if (order.Order.RestaurantTableId.HasValue)
            {
                document.Lines.Add(new PrintLine { Text = $"Table Id: {order.Order.RestaurantTableId}" });
            }

            foreach (var item in order.Items)
            {
                document.Lines.Add(new PrintLine { Text = $"{item.Item.Quantity}x {item.Item.MenuItemName}", Emphasize = true });
                foreach (var modifier in item.Modifiers)
                {
                    // Modifiers are listed by name only, without their price adjustments.
                    document.Lines.Add(new PrintLine { Text = $"   {modifier.ModifierName}" });
                }

                if (!string.IsNullOrWhiteSpace(item.Item.Note))
                {
                    document.Lines.Add(new PrintLine { Text = $"   Note: {item.Item.Note}" });
                }
            }

            _printer.Print(document);
        }
    }
}
