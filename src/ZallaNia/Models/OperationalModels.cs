/*
 * Plain data holders passed between the licensing, table, order, payment and reporting code. They
 * only carry values, except for two ToString overrides that produce list display text.
 */
using System.Collections.Generic;
using ZallaNia.Models;

namespace ZallaNia.Models
{
    /// <summary>
    /// Snapshot built by LicensingService.GetRuntimeState. StatusMessage is either "Licensed" or
    /// the trial's message, and the nullable members hold the inputs that decided IsLicensed.
    /// </summary>
    public sealed class RuntimeLicenseState
    {
        public bool IsLicensed { get; set; }
        public string StatusMessage { get; set; }
        public string InstalledLicenseKey { get; set; }
        public string ProductVersion { get; set; }
        public MachineIdentity? MachineIdentity { get; set; }
        public TrialStatus? TrialStatus { get; set; }
        public LicenseValidationResult? ValidationResult { get; set; }
        public LicenseInfo? LicenseInfo { get; set; }
    }

    /// <summary>
    /// LicenseType is filled only on successful results from LicenseVerificationService.
    /// </summary>
    public sealed class LicenseValidationResult
    {
        public bool IsValid { get; set; }
        public string Message { get; set; }
        public string LicenseType { get; set; }
    }

    public sealed class ActivationResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// List entry for a table; ActiveOrder stays null when no order is attached to the table.
    /// </summary>
    public sealed class TableStatusView
    {
        public RestaurantTable Table { get; set; }
        public Order? ActiveOrder { get; set; }
        public override string ToString()
        {
            // A table without an order shows its name and capacity, e.g. "T4 (6)"; a table with an
            // order shows its name, the order status and the total formatted as in "T4 - <status>
            // - $23.50".
            return ActiveOrder is null
                ? $"{Table.Name} ({Table.Capacity})"
                : $"{Table.Name} - {ActiveOrder.OrderStatus} - ${ActiveOrder.Total:0.00}";
        }
    }

    public sealed class HeldOrderView
    {
        public long OrderId { get; set; }
        public string OrderNumber { get; set; }
        public string Label { get; set; }
        public decimal Total { get; set; }
        /// <summary>
        /// Display text for held-order lists, e.g. number "A-102", label "Bar" and total 18 give
        /// "A-102 - Bar - $18.00".
        /// </summary>
        public override string ToString() => $"{OrderNumber} - {Label} - ${Total:0.00}";
    }

    public sealed class DailySalesSummaryRow
    {
        public string BusinessDate { get; set; }
        public int ClosedOrders { get; set; }
        public decimal GrossSales { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal NetSales { get; set; }
    }

    public sealed class ItemSalesSummaryRow
    {
        public string ItemName { get; set; }
        public int Quantity { get; set; }
        public decimal GrossSales { get; set; }
    }

    public sealed class PaymentSummaryRow
    {
        public string PaymentType { get; set; }
        public int PaymentCount { get; set; }
        public decimal Amount { get; set; }
    }

    public sealed class TaxSummaryRow
    {
        public decimal TaxableSales { get; set; }
        public decimal NonTaxableSales { get; set; }
        public decimal TaxCollected { get; set; }
    }

    /// <summary>
    /// Neither list has an initializer, so both stay null until the code that builds the summary
    /// assigns them.
    /// </summary>
    public sealed class ShiftCloseSummary
    {
        public DailySalesSummaryRow DailySales { get; set; }
        public List<PaymentSummaryRow> Payments { get; set; }
        public TaxSummaryRow Tax { get; set; }
        public List<ItemSalesSummaryRow> TopItems { get; set; }
    }

    public sealed class PaymentRequest
    {
        public PaymentType PaymentType { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// Reference is optional, so a payment may carry no reference text.
        /// </summary>
        public string? Reference { get; set; }
        public bool PrintReceipt { get; set; }
        public bool PrintKitchenTicket { get; set; }
    }
}
