/*
 * Exercises payment completion end to end through the TestApp harness, which builds the program on
 * a fresh database and records printed documents instead of sending them. Each test starts or
 * resumes an order, adds seeded menu items, and pays through the payment service. It then reads
 * back the order, the table status, the trial counters or the captured print documents to check
 * the outcome. The last test drives the trial service directly, rewriting the stored trial dates
 * and daily count to check the daily reset, the daily limit and the fourteen-day expiry.
 */
using System;
using System.Linq;
using Xunit;
using ZallaNia.Business;
using ZallaNia.Infrastructure.Licensing;
using ZallaNia.Models;

namespace ZallaNia.Tests
{
    public class PaymentTests
    {
        [Fact]
        public void Paying_closes_the_order_stores_the_payment_frees_the_table_and_counts_for_the_trial()
        {
            // Disposing the harness clears the XDG_DATA_HOME override and deletes the temporary
            // folder, so each test begins on an empty database.
            using var app = new TestApp();
            // Table 1 gets seeded menu item 3; AddItem returns the order as stored, and its total
            // becomes the payment amount, which the checks below expect to be 11.99.
            var order = app.AddItem(app.Orders.StartOrResumeTableOrder(1), 3);
            // Read before paying so the checks can confirm that exactly one order is used up by
            // the payment.
            var before = app.Context.LicensingService.GetRuntimeState().TrialStatus.RemainingOrdersToday;

            var result = app.Pay(order);

            Assert.True(result.Success);
            Assert.Equal(EdgeCaseMessages.PaymentCompleted, result.Message);
            var stored = app.Orders.GetOrder(order.Order.OrderId);
            Assert.Equal(OrderStatus.Closed, stored.Order.OrderStatus);
            Assert.NotEqual(string.Empty, stored.Order.ClosedUtc);
            var payment = Assert.Single(stored.Payments);
            Assert.Equal(11.99m, payment.Amount);
            Assert.Equal(PaymentType.Cash, payment.PaymentType);
            // A closed order no longer counts as the table's active order, so the table is free
            // again.
            Assert.Null(app.Table(1).ActiveOrder);
            Assert.Equal(before - 1, app.Context.LicensingService.GetRuntimeState().TrialStatus.RemainingOrdersToday);
            // Pay asks for neither a receipt nor a kitchen ticket by default, so nothing may be
            // printed.
            Assert.Empty(app.Printed);
        }

        [Fact]
        public void Paying_an_order_without_items_is_refused_and_changes_nothing()
        {
            using var app = new TestApp();
            var order = app.Orders.StartOrResumeTableOrder(1);

            // A receipt is requested here to show that a refused payment prints nothing either.
            var result = app.Pay(order, receipt: true);

            Assert.False(result.Success);
            Assert.Equal(EdgeCaseMessages.NoItemsToPay, result.Message);
            Assert.Equal(OrderStatus.Open, app.Orders.GetOrder(order.Order.OrderId).Order.OrderStatus);
            // The refused payment must not count toward the trial's daily completed orders.
            Assert.Equal(0, app.Settings.GetTrialInfo().DailyCompletedOrderCount);
            Assert.Empty(app.Printed);
        }

        [Fact]
        public void Payment_is_refused_with_the_trial_message_when_the_trial_cannot_complete_orders()
        {
            using var app = new TestApp();
            var order = app.AddItem(app.Orders.StartCounterOrder("Dee"), 8);
            // The main window reads the trial status at start, which records the first run.
            app.Context.LicensingService.GetRuntimeState();
            var trial = app.Settings.GetTrialInfo();
            // Setting the count to the daily limit leaves no orders for today, while the trial
            // itself is not expired.
            trial.DailyCompletedOrderCount = app.Settings.GetTrialDailyLimit();
            app.Settings.SaveTrialInfo(trial);

            var result = app.Pay(order, receipt: true);

            Assert.False(result.Success);
            // The refusal reuses the trial status message rather than a fixed payment message.
            Assert.Equal(app.Context.LicensingService.GetRuntimeState().TrialStatus.StatusMessage, result.Message);
            Assert.Equal(OrderStatus.Open, app.Orders.GetOrder(order.Order.OrderId).Order.OrderStatus);
            Assert.Empty(app.Printed);
        }

        [Fact]
        public void Receipt_goes_to_the_receipt_printer_with_lines_totals_trial_mark_and_footer()
        {
            using var app = new TestApp();
            var settings = app.Context.SettingsService.GetAppSettings();
            settings.ReceiptPrinterName = "Receipt";
            settings.KitchenPrinterName = "Kitchen";
            settings.ReceiptFooter = "Thanks!";
            app.Context.SettingsService.SaveAppSettings(settings);
            var order = app.Orders.StartCounterOrder("Eve");
            var nachos = app.Context.CatalogService.GetMenuItemDetail(1);
            var medium = nachos.ModifierGroups[0].Items.Single(x => x.Name == "Medium");
            app.Orders.AddItem(order, nachos, new[] { new ModifierSelection { ModifierItemId = medium.ModifierItemId, ModifierName = medium.Name } }, "extra salsa");

            // The order is read back after adding the item so that the amount Pay sends equals the
            // stored total.
            Assert.True(app.Pay(app.Orders.GetOrder(order.Order.OrderId), PaymentType.CardPaidExternally, receipt: true).Success);

            var receipt = Assert.Single(app.Printed);
            Assert.Equal("Receipt", receipt.PrinterName);
            var lines = receipt.Lines.Select(x => x.Text).ToList();
            Assert.Contains($"Order: {order.Order.OrderNumber}", lines);
            Assert.Contains("1x Nachos $9.99", lines);
            // Modifiers are indented under their item with their own price, here zero.
            Assert.Contains("   + Medium $0.00", lines);
            Assert.Contains("   Note: extra salsa", lines);
            Assert.Contains("Total: $9.99", lines);
            Assert.Contains("Payment: CardPaidExternally", lines);
            // The trial mark and the footer must be the last two receipt lines, in that order.
            Assert.Equal(new[] { "TRIAL VERSION", "Thanks!" }, lines.Skip(lines.Count - 2));
        }

        [Fact]
        public void Kitchen_ticket_prints_only_when_asked_for_and_auto_print_is_on()
        {
            using var app = new TestApp();
            var settings = app.Context.SettingsService.GetAppSettings();
            settings.KitchenPrinterName = "Kitchen";
            app.Context.SettingsService.SaveAppSettings(settings);

            // With auto print off, asking for a kitchen ticket prints nothing.
            Assert.True(app.Pay(app.AddItem(app.Orders.StartOrResumeTableOrder(5), 2), kitchen: true).Success);
            Assert.Empty(app.Printed);

            settings.AutoPrintKitchenTicket = true;
            app.Context.SettingsService.SaveAppSettings(settings);
            Assert.True(app.Pay(app.AddItem(app.Orders.StartOrResumeTableOrder(5), 2), kitchen: true, receipt: true).Success);

            // The kitchen ticket comes first, then the receipt, which is sent with an empty
            // printer name because this test sets no receipt printer.
            Assert.Equal(new[] { "Kitchen", string.Empty }, app.Printed.Select(x => x.PrinterName));
            // The order line is left out because its number varies; the ticket names the order
            // type and the table and lists items without prices.
            Assert.Equal(new[] { "Kitchen Ticket", "Type: DineIn", "Table Id: 5", "1x Spring Rolls" },
                app.Printed[0].Lines.Select(x => x.Text).Where(x => !x.StartsWith("Order:")));
            Assert.DoesNotContain(app.Printed[0].Lines, x => x.Text.Contains("$"));
        }

        [Fact]
        public void Trial_resets_the_count_on_a_new_day_and_stops_at_the_daily_limit_and_after_fourteen_days()
        {
            using var app = new TestApp();
            var trialService = new TrialService(app.Settings);
            var today = DateTime.UtcNow.Date;
            var limit = app.Settings.GetTrialDailyLimit();

            // Overwrites the stored first-run date and counter date, as yyyy-MM-dd strings, along
            // with the daily count.
            void Store(DateTime firstRun, DateTime counterDay, int count)
            {
                var info = app.Settings.GetTrialInfo();
                info.FirstRunUtc = firstRun.ToString("yyyy-MM-dd");
                info.DailyCounterDateUtc = counterDay.ToString("yyyy-MM-dd");
                info.DailyCompletedOrderCount = count;
                app.Settings.SaveTrialInfo(info);
            }

            // A first run three days ago gives 14 - 3 = 11 remaining days, and a count of limit -
            // 1 leaves one order today.
            Store(today.AddDays(-3), today, limit - 1);
            var status = trialService.GetStatus();
            Assert.True(status.CanCompleteOrders);
            Assert.Equal(1, status.RemainingOrdersToday);
            Assert.Equal(11, status.RemainingDays);

            // Reaching the limit stops orders for today without expiring the trial.
            trialService.RegisterCompletedOrder();
            status = trialService.GetStatus();
            Assert.False(status.CanCompleteOrders);
            Assert.False(status.IsExpired);

            // A counter dated yesterday is reset when the status is read, and the reset is saved,
            // so the stored count reads 0.
            Store(today.AddDays(-3), today.AddDays(-1), limit);
            Assert.Equal(limit, trialService.GetStatus().RemainingOrdersToday);
            Assert.Equal(0, app.Settings.GetTrialInfo().DailyCompletedOrderCount);

            // Day 13 is still inside the trial; from day 14 the trial is expired with zero days
            // left.
            Store(today.AddDays(-13), today, 0);
            Assert.True(trialService.GetStatus().CanCompleteOrders);

            Store(today.AddDays(-14), today, 0);
            status = trialService.GetStatus();
            Assert.True(status.IsExpired);
            Assert.False(status.CanCompleteOrders);
            Assert.Equal(0, status.RemainingDays);
        }
    }
}
