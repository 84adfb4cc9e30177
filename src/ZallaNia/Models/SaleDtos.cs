/*
 * Groups sale data for passing between parts of the program. OrderAggregate bundles an Order with
 * its lines and payments, and OrderItemAggregate bundles a line with its modifiers. The remaining
 * classes carry menu detail, chosen modifiers, settings, trial status and machine identity.
 */
using System;
using System.Collections.Generic;

namespace ZallaNia.Models
{
    public sealed class OrderAggregate
    {
        /// <summary>
        /// The lists are created here and have private setters, so callers can add to them but not
        /// replace them; Order itself starts null.
        /// </summary>
        public OrderAggregate()
        {
            Items = new List<OrderItemAggregate>();
            Payments = new List<Payment>();
        }

        public Order Order { get; set; }
        public List<OrderItemAggregate> Items { get; private set; }
        public List<Payment> Payments { get; private set; }
    }

    public sealed class OrderItemAggregate
    {
        public OrderItemAggregate()
        {
            Modifiers = new List<OrderItemModifier>();
        }

        public OrderItem Item { get; set; }
        public List<OrderItemModifier> Modifiers { get; private set; }
    }

    /// <summary>
    /// Unlike the aggregates, these lists are settable and start null.
    /// </summary>
    public sealed class MenuItemDetail
    { public MenuItem MenuItem { get; set; } public List<ModifierGroupDetail> ModifierGroups { get; set; } }
    public sealed class ModifierGroupDetail { public ModifierGroup Group { get; set; } public List<ModifierItem> Items { get; set; } }
    /// <summary>
    /// Carries a modifier's id, name and price, without its group or active flag.
    /// </summary>
    public sealed class ModifierSelection { public long ModifierItemId { get; set; } public string ModifierName { get; set; } public decimal PriceAdjustment { get; set; } }

    public sealed class AppSettings
    {
        public decimal TaxRatePercent { get; set; }
        public string ReceiptPrinterName { get; set; }
        public string KitchenPrinterName { get; set; }
        public string ReceiptFooter { get; set; }
        public bool AutoPrintKitchenTicket { get; set; }
    }
 /// <summary>
 /// These are plain values; nothing here keeps RemainingOrdersToday, IsExpired or CanCompleteOrders
 /// consistent with the other fields.
 /// </summary>
 public sealed class TrialStatus { public DateTime FirstRunDateUtc { get; set; } public int RemainingDays { get; set; } public int DailyOrderLimit { get; set; } public int RemainingOrdersToday { get; set; } public bool IsExpired { get; set; } public bool CanCompleteOrders { get; set; } public string StatusMessage { get; set; } }
 public sealed class MachineIdentity { public string MachineName { get; set; } public string MachineCode { get; set; } public string FingerprintHash { get; set; } }
}
