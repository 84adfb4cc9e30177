/*
 * Tests order taking through the services and the main window, with a new database for each test:
 * seeding, table and counter orders, line totals and rounding, quantity and note changes,
 * clearing, holding and reopening. TestApp supplies the built context and helpers that add a
 * seeded menu item by id, set the tax rate, and look up a table's status by number. Form tests
 * show the window and then find its controls by text or type, so they depend on the captions in
 * Strings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZallaNia.Infrastructure.Licensing;
using ZallaNia.Models;
using ZallaNia.Services;
using ZallaNia.UI;

namespace ZallaNia.Tests
{
    public class OrderTests
    {
        [Fact]
        public void Bootstrapper_opens_a_new_database_with_the_seeded_menu_tables_and_trial()
        {
            using var app = new TestApp();
            var catalog = app.Context.CatalogService;

            // A new database holds five categories in display order, and the first one,
            // Appetizers, holds Nachos and Spring Rolls.
            Assert.Equal(new[] { "Appetizers", "Entrees", "Drinks", "Desserts", "Sides" }, catalog.GetActiveCategories().Select(x => x.Name));
            Assert.Equal(new[] { "Nachos", "Spring Rolls" }, catalog.GetActiveMenuItems(catalog.GetActiveCategories()[0].CategoryId).Select(x => x.Name));
            var tables = app.Orders.GetTableStatus();
            Assert.Equal(8, tables.Count);
            Assert.All(tables, x => Assert.Null(x.ActiveOrder));
            Assert.Empty(app.Orders.GetHeldOrders());
            var state = app.Context.LicensingService.GetRuntimeState();
            Assert.False(state.IsLicensed);
            Assert.True(state.TrialStatus.CanCompleteOrders);
            Assert.Equal(TrialService.TrialPeriodDays, state.TrialStatus.RemainingDays);

            // A second start on the same database keeps what is there and seeds nothing twice.
            new ApplicationBootstrapper().Build(app);
            // Passing the TestApp as the printer, a second Build opens the same database and still
            // finds five categories.
            Assert.Equal(5, catalog.GetAllCategories().Count);
        }

        [Fact]
        public void Table_order_starts_once_and_resumes_on_the_next_click()
        {
            using var app = new TestApp();

            var order = app.Orders.StartOrResumeTableOrder(3);
            Assert.Equal(OrderType.DineIn, order.Order.OrderType);
            Assert.Equal(3, order.Order.RestaurantTableId);
            Assert.Equal(OrderStatus.Open, order.Order.OrderStatus);
            app.AddItem(order, 8);

            // A second call for the same table returns the order already open there, with its one
            // line, and starts no new order.
            var resumed = app.Orders.StartOrResumeTableOrder(3);
            Assert.Equal(order.Order.OrderId, resumed.Order.OrderId);
            Assert.Single(resumed.Items);
            Assert.Equal(4.25m, app.Table(3).ActiveOrder.Total);
            Assert.Null(app.Table(4).ActiveOrder);
        }

        [Fact]
        public void Counter_order_is_stored_under_the_customer_name()
        {
            using var app = new TestApp();

            var order = app.Orders.StartCounterOrder("Ana");

            var stored = app.Orders.GetOrder(order.Order.OrderId);
            Assert.Equal(OrderType.Counter, stored.Order.OrderType);
            Assert.Equal("Ana", stored.Order.CustomerName);
            Assert.Null(stored.Order.RestaurantTableId);
            Assert.Equal(string.Empty, stored.Order.ClosedUtc);
            // Even a null customer name creates an order, and each new order gets its own number;
            // an open order's ClosedUtc is an empty string, not null.
            Assert.NotEqual(order.Order.OrderNumber, app.Orders.StartCounterOrder(null).Order.OrderNumber);
        }

        [Fact]
        public void Item_with_modifiers_and_note_is_stored_with_taxed_totals()
        {
            using var app = new TestApp();
            app.SetTaxRate(10m);
            var order = app.Orders.StartCounterOrder("Ben");
            var detail = app.Context.CatalogService.GetMenuItemDetail(3);
            var addOns = detail.ModifierGroups.Single().Items;
            // Takes every Add-on except Onions, leaving Extra Cheese and Pickles.
            var picked = addOns.Where(x => x.Name != "Onions")
                .Select(x => new ModifierSelection { ModifierItemId = x.ModifierItemId, ModifierName = x.Name, PriceAdjustment = x.PriceAdjustment })
                .ToList();

            app.Orders.AddItem(order, detail, picked, "no sauce");
            var stored = app.AddItem(order, 5);

            var burger = stored.Items[0];
            Assert.Equal("Chicken Burger", burger.Item.MenuItemName);
            Assert.Equal("no sauce", burger.Item.Note);
            Assert.Equal(new[] { "Extra Cheese", "Pickles" }, burger.Modifiers.Select(x => x.ModifierName));
            // 13.74 is the burger's 11.99 plus 1.75 for the two modifiers, and its 10% tax of
            // 1.374 rounds to 1.37.
            Assert.Equal(13.74m, burger.Item.LineSubtotal);
            Assert.Equal(1.37m, burger.Item.LineTax);
            Assert.Equal("Iced Tea", stored.Items[1].Item.MenuItemName);
            // 24.73 is 13.74 plus the Iced Tea's 10.99, whose tax of 1.099 rounds to 1.10; the
            // order tax 2.47 is the sum of the rounded line taxes, and 24.73 plus 2.47 is 27.20.
            Assert.Equal(24.73m, stored.Order.Subtotal);
            Assert.Equal(2.47m, stored.Order.TaxAmount);
            Assert.Equal(27.20m, stored.Order.Total);

            // The dialog's note box fills the space below its title instead of lying under it.
            using var dialog = new ModifierSelectionForm(detail);
            // Showing the dialog runs its layout, so the control positions checked below are
            // final.
            dialog.Show();
            var noteBox = TestApp.All(dialog).OfType<TextBox>().Single();
            Assert.True(noteBox.Top >= noteBox.Parent.Controls.OfType<Label>().Single().Bottom);
        }

        [Fact]
        public void Recalculate_rounds_each_line_half_away_from_zero_and_taxes_only_taxable_lines()
        {
            using var app = new TestApp();
            app.SetTaxRate(8.25m);
            var order = new OrderAggregate { Order = new Order() };
            foreach (var (price, taxable) in new[] { (10m, true), (10m, true), (5m, false) })
            {
                order.Items.Add(new OrderItemAggregate { Item = new OrderItem { BasePrice = price, Quantity = 1, IsTaxable = taxable } });
            }

            var withModifier = new OrderItemAggregate { Item = new OrderItem { BasePrice = 3m, Quantity = 1, IsTaxable = false } };
            withModifier.Modifiers.Add(new OrderItemModifier { PriceAdjustment = 0.335m });
            order.Items.Add(withModifier);

            app.Orders.Recalculate(order);

            // 8.25% of each 10.00 line is 0.825, which rounds half away from zero to 0.83 where
            // rounding half to even would give 0.82; the two non-taxable lines get no tax.
            Assert.Equal(new[] { 0.83m, 0.83m, 0m, 0m }, order.Items.Select(x => x.Item.LineTax));
            // The modifier adds 0.335 to the base of 3, so 3.335 rounds to 3.34.
            Assert.Equal(3.34m, withModifier.Item.LineSubtotal);
            // 10 plus 10 plus 5 plus 3.34 gives 28.34.
            Assert.Equal(28.34m, order.Order.Subtotal);
            // The order tax is the sum of the rounded line taxes, 0.83 plus 0.83; 8.25% of the
            // 20.00 taxable total would give only 1.65.
            Assert.Equal(1.66m, order.Order.TaxAmount);
            Assert.Equal(30.00m, order.Order.Total);
        }

        [Fact]
        public void Quantity_and_note_change_the_selected_line_and_zero_removes_it()
        {
            using var app = new TestApp();
            var order = app.Orders.StartCounterOrder("Cy");
            order = app.AddItem(app.AddItem(order, 6), 7);

            app.Orders.UpdateQuantity(order, 0, 3);
            app.Orders.UpdateNote(order, 1, "no ice");
            var stored = app.Orders.GetOrder(order.Order.OrderId);
            Assert.Equal(3, stored.Items[0].Item.Quantity);
            // Three lemonades at 1.99 make 5.97, and with the 3.49 Cola and no tax that gives the
            // total.
            Assert.Equal(5.97m + 3.49m, stored.Order.Total);
            Assert.Equal("no ice", stored.Items[1].Item.Note);

            // An index outside the lines changes nothing.
            var updated = stored.Order.UpdatedUtc;
            // The order has two lines, so index 2 and index -1 both lie outside them and neither
            // touches UpdatedUtc.
            app.Orders.UpdateQuantity(stored, 2, 5);
            app.Orders.UpdateQuantity(stored, -1, 5);
            Assert.Equal(updated, stored.Order.UpdatedUtc);
            Assert.Equal(2, app.Orders.GetOrder(order.Order.OrderId).Items.Count);

            app.Orders.UpdateQuantity(stored, 0, 0);
            stored = app.Orders.GetOrder(order.Order.OrderId);
            Assert.Equal("Cola", stored.Items.Single().Item.MenuItemName);
            Assert.Equal(3.49m, stored.Order.Total);
        }

        [Fact]
        public void Clear_drops_the_order_from_the_screen_while_its_table_stays_taken()
        {
            using var app = new TestApp();
            using var form = new MainPosForm(app.Context);
            form.Show();
            // The button is looked up again on each call, because refreshes replace the table
            // buttons with new ones.
            Button Table() => TestApp.All(form).OfType<Button>().Single(x => x.Text.StartsWith("Table 2"));
            bool Shown(string orderNumber) => TestApp.All(form).OfType<Label>().Any(x => x.Text.Contains(orderNumber));
            var free = Table().BackColor;

            Table().PerformClick();
            var order = app.Table(2).ActiveOrder;
            Assert.True(Shown(order.OrderNumber));
            // An occupied table's button gets a different colour from a free one.
            Assert.NotEqual(free, Table().BackColor);

            // Clear takes the order off the screen only; it stays Open, so its table stays taken.
            TestApp.All(form).OfType<Button>().Single(x => x.Text == "Clear").PerformClick();
            Assert.False(Shown(order.OrderNumber));
            Assert.NotEqual(free, Table().BackColor);
            Assert.Equal(OrderStatus.Open, app.Orders.GetOrder(order.OrderId).Order.OrderStatus);
        }

        [Fact]
        public void Category_clicks_and_refreshes_dispose_the_buttons_they_replace()
        {
            using var app = new TestApp();
            using var form = new MainPosForm(app.Context);
            form.Show();
            // Matches on the start of the text, because menu item and table buttons also show a
            // price or status after a line break.
            Button Find(string text) => TestApp.All(form).OfType<Button>().First(x => x.Text.StartsWith(text));
            var category = Find("Drinks");
            var menuItem = Find("Nachos");

            // Clicking a category rebuilds the menu item buttons and disposes the old ones, such
            // as Nachos.
            category.PerformClick();
            Assert.True(menuItem.IsDisposed);

            Find("Table 2").PerformClick();
            // Holding the order refreshes the window, which also rebuilds the category buttons.
            Find("Hold").PerformClick();
            Assert.True(category.IsDisposed);
        }

        [Fact]
        public void Held_order_is_listed_keeps_its_table_and_reopens()
        {
            using var app = new TestApp();
            // Item 1, Nachos at 9.99, is the only line, so the held total is 9.99.
            var order = app.AddItem(app.Orders.StartOrResumeTableOrder(2), 1);

            app.Orders.HoldOrder(order);

            var held = Assert.Single(app.Orders.GetHeldOrders());
            Assert.Equal(order.Order.OrderId, held.OrderId);
            Assert.Equal(9.99m, held.Total);
            // A held order keeps its table, whose active order now shows Held.
            Assert.Equal(OrderStatus.Held, app.Table(2).ActiveOrder.OrderStatus);

            var reopened = app.Orders.GetOrder(held.OrderId);
            app.Orders.ReopenOrder(reopened);
            Assert.Empty(app.Orders.GetHeldOrders());
            Assert.Equal(OrderStatus.Open, app.Table(2).ActiveOrder.OrderStatus);
            // After reopening, clicking the table resumes the same order instead of starting
            // another.
            Assert.Equal(order.Order.OrderId, app.Orders.StartOrResumeTableOrder(2).Order.OrderId);
        }
    }
}
