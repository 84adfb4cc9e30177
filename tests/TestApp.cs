using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZallaNia.Data;
using ZallaNia.Infrastructure.Printing;
using ZallaNia.Infrastructure.Settings;
using ZallaNia.Models;
using ZallaNia.Services;

// Every test points the data folder at a temporary one through XDG_DATA_HOME, which is process
// wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZallaNia.Tests
{
    /// <summary>
    /// The program as its bootstrapper builds it, on a new database in a temporary folder, with a
    /// printer that records the documents instead of sending them to a device.
    /// </summary>
    internal sealed class TestApp : IDisposable, IPosPrinter
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "zallania-test-" + Guid.NewGuid().ToString("N"));

        public TestApp()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _folder);
            Context = new ApplicationBootstrapper().Build(this);
            Settings = new SettingsRepository(new DbConnectionFactory(AppPaths.GetDatabasePath()));
        }

        public BootstrapContext Context { get; }
        public OrderService Orders => Context.OrderService;
        public SettingsRepository Settings { get; }
        public List<PrintDocumentModel> Printed { get; } = new();

        public void Print(PrintDocumentModel document) => Printed.Add(document);

        /// <summary>
        /// Adds a seeded menu item with no modifiers and returns the order as stored.
        /// </summary>
        public OrderAggregate AddItem(OrderAggregate order, long menuItemId)
        {
            Orders.AddItem(order, Context.CatalogService.GetMenuItemDetail(menuItemId), null, string.Empty);
            return Orders.GetOrder(order.Order.OrderId);
        }

        public ActivationResult Pay(OrderAggregate order, PaymentType type = PaymentType.Cash, bool receipt = false, bool kitchen = false)
        {
            return Context.PaymentService.CompleteOrderPayment(order, new PaymentRequest
            {
                PaymentType = type,
                Amount = order.Order.Total,
                PrintReceipt = receipt,
                PrintKitchenTicket = kitchen,
            });
        }

        public void SetTaxRate(decimal percent)
        {
            var settings = Context.SettingsService.GetAppSettings();
            settings.TaxRatePercent = percent;
            Context.SettingsService.SaveAppSettings(settings);
        }

        /// <summary>
        /// Every control inside a form, depth first.
        /// </summary>
        public static IEnumerable<Control> All(Control root) =>
            root.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        public TableStatusView Table(long tableId) => Orders.GetTableStatus().Single(x => x.Table.RestaurantTableId == tableId);

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }
    }
}
