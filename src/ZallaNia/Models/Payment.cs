/*
 * Records one payment toward an order, linked by OrderId; OrderAggregate keeps these in a list per
 * order.
 */
namespace ZallaNia.Models
{
    public sealed class Payment
    {
        public long PaymentId { get; set; }
        public long OrderId { get; set; }
        public PaymentType PaymentType { get; set; }
        public decimal Amount { get; set; }
        public string Reference { get; set; }
        public string PaidUtc { get; set; }
    }
}
