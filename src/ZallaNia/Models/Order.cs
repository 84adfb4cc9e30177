/*
 * Three plain classes describe a sale: an Order header, its OrderItem lines and each line's
 * OrderItemModifier entries. They are linked by OrderId and OrderItemId values rather than object
 * references. Money is decimal and times are strings.
 */
namespace ZallaNia.Models
{
    public sealed class Order
    {
        public long OrderId { get; set; }
        public string OrderNumber { get; set; }
        public OrderType OrderType { get; set; }
        public OrderStatus OrderStatus { get; set; }
        /// <summary>
        /// Nullable, so an order can exist with no table.
        /// </summary>
        public long? RestaurantTableId { get; set; }
        public string CustomerName { get; set; }
        public string OrderNote { get; set; }
        public decimal Subtotal { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal Total { get; set; }
        public string CreatedUtc { get; set; }
        public string UpdatedUtc { get; set; }
        public string ClosedUtc { get; set; }
    }

    public sealed class OrderItem
    {
        public long OrderItemId { get; set; }
        public long OrderId { get; set; }
        public long MenuItemId { get; set; }
        /// <summary>
        /// Keeps the item's name on the line itself as well as its MenuItemId.
        /// </summary>
        public string MenuItemName { get; set; }
        public decimal BasePrice { get; set; }
        public int Quantity { get; set; }
        public bool IsTaxable { get; set; }
        public string Note { get; set; }
        public int SortOrder { get; set; }
        /// <summary>
        /// Line amounts are stored values; nothing here computes them from BasePrice, Quantity or
        /// modifiers.
        /// </summary>
        public decimal LineSubtotal { get; set; }
        public decimal LineTax { get; set; }
        public decimal LineTotal { get; set; }
    }

    public sealed class OrderItemModifier
    {
        public long OrderItemModifierId { get; set; }
        public long OrderItemId { get; set; }
        public long ModifierItemId { get; set; }
        public string ModifierName { get; set; }
        public decimal PriceAdjustment { get; set; }
        public int SortOrder { get; set; }
    }
}
