/*
 * Enumerations for order status, order type, payment type and printed document type; each starts
 * at 1, so a default zero value matches no named member.
 */
namespace ZallaNia.Models
{
    public enum OrderStatus
    {
        Open = 1,
        Held = 2,
        Paid = 3,
        Closed = 4,
        Cancelled = 5
    }

    public enum OrderType
    {
        DineIn = 1,
        Counter = 2
    }

    public enum PaymentType
    {
        Cash = 1,
        CardPaidExternally = 2
    }

    public enum PrintDocumentType
    {
        CustomerReceipt = 1,
        KitchenTicket = 2
    }
}
