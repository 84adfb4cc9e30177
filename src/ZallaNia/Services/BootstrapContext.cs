using ZallaNia.Infrastructure.Licensing;

namespace ZallaNia.Services;

/// <summary>
/// The services the main window and its dialogs work through, built once at start.
/// </summary>
public sealed class BootstrapContext
{
    public OrderService OrderService { get; set; }
    public CatalogService CatalogService { get; set; }
    public PaymentService PaymentService { get; set; }
    public LicensingService LicensingService { get; set; }
    public SettingsService SettingsService { get; set; }
    public ReportsService ReportsService { get; set; }
}
