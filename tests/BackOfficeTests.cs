/*
 * Runs the back-office features end to end over a new TestApp: reports built from paid orders,
 * catalog saves and links, the management form, a settings round trip, and the refusal of bad
 * license keys. Each test creates and disposes its own TestApp, so no test sees another test's
 * orders. Menu item and group ids refer to the seeded catalog of a new database; for example, item
 * 3 is the Chicken Burger at 11.99.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using Xunit;
using ZallaNia.Licensing.Models;
using ZallaNia.Licensing.Services;
using ZallaNia.Models;
using ZallaNia.Services;
using ZallaNia.UI;
using MenuItem = ZallaNia.Models.MenuItem;

namespace ZallaNia.Tests
{
    public class BackOfficeTests
    {
        [Fact]
        public void Reports_show_the_figures_of_the_days_paid_orders_under_each_listed_report()
        {
            using var app = new TestApp();
            app.SetTaxRate(10m);
            // Table 1 with one Chicken Burger is paid in cash: 11.99 plus 10% tax, 1.199 rounded
            // to 1.20, gives 13.19.
            app.Pay(app.AddItem(app.Orders.StartOrResumeTableOrder(1), 3));
            // Item 6 is the Lemonade; with its quantity set to 2 the line is 3.98, and its tax of
            // 0.398 rounds to 0.40, giving 4.38, which is paid by card.
            var lemonade = app.AddItem(app.Orders.StartCounterOrder("Flo"), 6);
            app.Orders.UpdateQuantity(lemonade, 0, 2);
            // The order is reloaded after the quantity change so that it is paid with its stored
            // totals.
            app.Pay(app.Orders.GetOrder(lemonade.Order.OrderId), PaymentType.CardPaidExternally);
            // Table 2 stays open and unpaid, so its item must not appear in any figure; that is
            // why only two orders count as closed.
            app.AddItem(app.Orders.StartOrResumeTableOrder(2), 1);
            var reports = app.Context.ReportsService;
            var today = DateTime.UtcNow.Date;

            using var form = new ReportsForm(reports);
            // The report names are taken from the form's only ComboBox, so data[0] to data[4]
            // follow the order the form lists them in.
            var captions = TestApp.All(form).OfType<ComboBox>().Single().Items.Cast<string>().ToList();
            var data = captions.Select(x => reports.GetReportData(x, today)).ToList();

            var daily = ((DailySalesSummaryRow[])data[0]).Single();
            // Gross 17.57 is 13.19 plus 4.38, tax 1.60 is 1.20 plus 0.40, and net 15.97 is gross
            // less tax, the same as 11.99 plus 3.98.
            Assert.Equal((2, 17.57m, 1.60m, 15.97m), (daily.ClosedOrders, daily.GrossSales, daily.TaxAmount, daily.NetSales));
            // Item figures are before tax: one burger at 11.99 and two lemonades at 3.98.
            Assert.Equal(new[] { ("Chicken Burger", 1, 11.99m), ("Lemonade", 2, 3.98m) },
                ((List<ItemSalesSummaryRow>)data[1]).Select(x => (x.ItemName, x.Quantity, x.GrossSales)));
            Assert.Equal(new[] { ("Cash", 1, 13.19m), ("CardPaidExternally", 1, 4.38m) },
                ((List<PaymentSummaryRow>)data[2]).Select(x => (x.PaymentType, x.PaymentCount, x.Amount)));
            var tax = ((TaxSummaryRow[])data[3]).Single();
            // Both items sold are taxable, so all of the 15.97 counts as taxable sales.
            Assert.Equal((15.97m, 0m, 1.60m), (tax.TaxableSales, tax.NonTaxableSales, tax.TaxCollected));
            Assert.Equal("Zet Report", captions[4]);
            Assert.Equal(2, ((ShiftCloseSummary[])data[4]).Single().TopItems.Count);
            // The summary for the day before counts nothing, so today's payments stay within
            // today's date.
            Assert.Equal(0, reports.GetDailySalesSummary(today.AddDays(-1)).ClosedOrders);
        }

        [Fact]
        public void Catalog_saves_new_and_changed_records_and_links_groups_in_the_given_order()
        {
            using var app = new TestApp();
            var catalog = app.Context.CatalogService;

            catalog.SaveCategory(new Category { Name = "Soups", DisplayOrder = 60, IsActive = true });
            var soups = catalog.GetAllCategories().Single(x => x.Name == "Soups");
            catalog.SaveModifierGroup(new ModifierGroup { Name = "Size", IsRequired = true, IsActive = true });
            var size = catalog.GetModifierGroups().Single(x => x.Name == "Size");
            catalog.SaveModifierItem(new ModifierItem { ModifierGroupId = size.ModifierGroupId, Name = "Large", PriceAdjustment = 1.25m, IsActive = true });
            catalog.SaveMenuItem(new MenuItem { CategoryId = soups.CategoryId, Name = "Tomato Soup", BasePrice = 5.50m, IsActive = true });
            var soup = catalog.GetActiveMenuItems(soups.CategoryId).Single();
            // Links the new Size group first and seeded group 1 second; the detail below must
            // return them in this order.
            catalog.SaveMenuItemModifierLinks(soup.MenuItemId, new[] { size.ModifierGroupId, 1L });

            var detail = catalog.GetMenuItemDetail(soup.MenuItemId);
            Assert.Equal(new[] { "Size", "Add-ons" }, detail.ModifierGroups.Select(x => x.Group.Name));
            // Display joins the modifier name with its signed price adjustment in the money
            // format.
            Assert.Equal("Large (+$1.25)", detail.ModifierGroups[0].Items.Single().Display);
            Assert.Equal(3, detail.ModifierGroups[1].Items.Count);
            // An id with no item gives null instead of an exception.
            Assert.Null(catalog.GetMenuItemDetail(999));

            soups.Name = "Hot Soups";
            soups.IsActive = false;
            // Saving a record that already has an id changes that record rather than adding one,
            // which the Single lookups below rely on.
            catalog.SaveCategory(soups);
            soup.BasePrice = 6m;
            catalog.SaveMenuItem(soup);
            Assert.DoesNotContain(catalog.GetActiveCategories(), x => x.CategoryId == soups.CategoryId);
            Assert.Equal("Hot Soups", catalog.GetAllCategories().Single(x => x.CategoryId == soups.CategoryId).Name);
            Assert.Equal(6m, catalog.GetMenuItemDetail(soup.MenuItemId).MenuItem.BasePrice);
        }

        [Fact]
        public void Management_keeps_the_shown_items_links_and_saves_a_new_item_with_the_groups_ticked_for_it()
        {
            using var app = new TestApp();
            var catalog = app.Context.CatalogService;
            using var form = new ManagementForm(catalog);
            form.Show();
            var tabs = TestApp.All(form).OfType<TabControl>().Single();
            // Selects the tab before searching, and counts only buttons inside a FlowLayoutPanel;
            // as their use below shows, index 0 saves and index 1 starts a new item.
            Button[] Buttons(int tab)
            {
                tabs.SelectedIndex = tab;
                return TestApp.All(tabs.TabPages[tab]).OfType<Button>().Where(x => x.Parent is FlowLayoutPanel).ToArray();
            }

            // A save on another tab refreshes every list; the menu item shown (Nachos) saved
            // as it is then keeps its links.
            var menuButtons = Buttons(1);
            // Saves on the categories tab, which rebuilds every list; menuButtons still holds the
            // menu page's buttons found before that save.
            Buttons(0)[0].PerformClick();
            Buttons(1);
            menuButtons[0].PerformClick();
            // Nachos, item 1, saved again unchanged, keeps its single link to Cooking.
            Assert.Equal(new[] { "Cooking" }, catalog.GetMenuItemDetail(1).ModifierGroups.Select(x => x.Group.Name));

            menuButtons[1].PerformClick();
            var page = tabs.TabPages[1];
            TestApp.All(page).OfType<TextBox>().First(x => x.Parent is TableLayoutPanel).Text = "Fish Tacos";
            TestApp.All(page).OfType<NumericUpDown>().First().Value = 12.5m;
            // Ticks the second group in the list, which is Toppings, the only group the new item
            // must be linked to.
            TestApp.All(page).OfType<CheckedListBox>().Single().SetItemChecked(1, true);
            menuButtons[0].PerformClick();

            var tacos = catalog.GetAllMenuItems().Single(x => x.Name == "Fish Tacos");
            Assert.Equal(12.5m, tacos.BasePrice);
            Assert.Equal(new[] { "Toppings" }, catalog.GetMenuItemDetail(tacos.MenuItemId).ModifierGroups.Select(x => x.Group.Name));
        }

        [Fact]
        public void Settings_come_back_as_saved_and_a_new_tax_rate_applies_from_the_next_change()
        {
            using var app = new TestApp();
            var order = app.AddItem(app.Orders.StartCounterOrder("Gus"), 5);
            var saved = new AppSettings { TaxRatePercent = 7.5m, ReceiptPrinterName = "Receipt", KitchenPrinterName = "Kitchen", ReceiptFooter = "See you", AutoPrintKitchenTicket = true };

            // Values saved here must come back from GetAppSettings field for field.
            app.Context.SettingsService.SaveAppSettings(saved);

            var loaded = app.Context.SettingsService.GetAppSettings();
            Assert.Equal((7.5m, "Receipt", "Kitchen", "See you", true),
                (loaded.TaxRatePercent, loaded.ReceiptPrinterName, loaded.KitchenPrinterName, loaded.ReceiptFooter, loaded.AutoPrintKitchenTicket));
            // The order was priced before the save at a tax of 0, and saving the settings does not
            // reprice it.
            Assert.Equal(0m, app.Orders.GetOrder(order.Order.OrderId).Order.TaxAmount);
            // Adding a line repriced the order, so the new 7.5% rate now applies to its line tax.
            Assert.Equal(0.82m, app.AddItem(order, 8).Items[0].Item.LineTax);
        }

        [Fact]
        public void Activation_refuses_empty_malformed_and_foreign_keys_and_stores_nothing()
        {
            using var app = new TestApp();
            var licensing = app.Context.LicensingService;
            // The payload names this product, version and machine, so the last two keys below fail
            // on their signature rather than on their content.
            var payload = LicenseSerializationService.Serialize(new LicensePayload
            {
                ProductName = "ZallaNia",
                ProductVersion = ProductMetadata.ProductVersion,
                MachineCode = licensing.GetRuntimeState().MachineIdentity.MachineCode,
                LicenseType = "Machine",
            });

            // Each key must fail with its own message: an empty key, text that is not a key, and
            // well-formed keys signed by RSA pairs of 2048 and 1024 bits made in the test.
            foreach (var (key, message) in new[]
            {
                ("", "License key is empty."),
                ("not a key", "License key format invalid."),
                (ForeignKey(payload, 2048), "License signature invalid."),
                (ForeignKey(payload, 1024), "License signature invalid."),
            })
            {
                var result = licensing.Activate(key, "Test Diner");
                Assert.False(result.Success);
                Assert.Equal(message, result.Message);
            }

            var state = licensing.GetRuntimeState();
            Assert.False(state.IsLicensed);
            // None of the failed attempts stores anything: the key and the customer name stay
            // empty, and the status message is still the trial's.
            Assert.Equal((string.Empty, string.Empty), (state.LicenseInfo.InstalledLicenseKey, state.LicenseInfo.CustomerName));
            Assert.Equal(state.TrialStatus.StatusMessage, state.StatusMessage);
        }

        /// <summary>
        /// A well-formed key signed with a key pair made here, which the program must refuse.
        /// </summary>
        private static string ForeignKey(string payload, int keySize)
        {
            // ToXmlString(true) includes the private parameters that Sign needs, and each call
            // makes a new key pair.
            using var rsa = new RSACryptoServiceProvider(keySize);
            return LicenseKeyService.Create(payload, LicenseSignatureService.Sign(payload, rsa.ToXmlString(true)));
        }
    }
}
