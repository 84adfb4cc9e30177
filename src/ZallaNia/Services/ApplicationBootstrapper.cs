using ZallaNia.Data;
using ZallaNia.Infrastructure.Licensing;
using ZallaNia.Infrastructure.Printing;
using ZallaNia.Infrastructure.Settings;

namespace ZallaNia.Services;

/// <summary>
/// Builds the application at start: prepares the database, then creates the repositories and
/// services over it and hands the services the forms use to the main window.
/// </summary>
public sealed class ApplicationBootstrapper
{
    /// <summary>
    /// Receipts and kitchen tickets go to the Windows printers unless another printer is given.
    /// </summary>
    public BootstrapContext Build(IPosPrinter? printer = null)
    {
        var connectionFactory = new DatabaseInitializer(AppPaths.GetDatabasePath()).Initialize();

        var catalogRepository = new CatalogRepository(connectionFactory);
        var orderRepository = new OrderRepository(connectionFactory);
        var settingsRepository = new SettingsRepository(connectionFactory);
        var reportsRepository = new ReportsRepository(connectionFactory);

        var trialService = new TrialService(settingsRepository);
        var licensingService = new LicensingService(
            settingsRepository,
            trialService,
            new MachineFingerprintService(),
            new LicenseVerificationService());
        var printingService = new PosPrintingService(printer ?? new WindowsPrinterService());

        return new BootstrapContext
        {
            OrderService = new OrderService(catalogRepository, orderRepository, settingsRepository),
            CatalogService = new CatalogService(catalogRepository),
            PaymentService = new PaymentService(orderRepository, settingsRepository, trialService, licensingService, printingService),
            LicensingService = licensingService,
            SettingsService = new SettingsService(settingsRepository),
            ReportsService = new ReportsService(reportsRepository)
        };
    }
}
