/*
 * Passes application settings through to the repository, and lists the installed printer names
 * sorted alphabetically.
 */
using ZallaNia.Data;
using ZallaNia.Models;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;

namespace ZallaNia.Services;

public sealed class SettingsService
{
    private readonly SettingsRepository _settingsRepository;

    public SettingsService(SettingsRepository settingsRepository)
    {
        _settingsRepository = settingsRepository;
    }

    public AppSettings GetAppSettings()
    {
        return _settingsRepository.GetAppSettings();
    }

    public void SaveAppSettings(AppSettings settings)
    {
        _settingsRepository.SaveAppSettings(settings);
    }

    public IReadOnlyList<string> GetInstalledPrinters()
    {
        // InstalledPrinters is a non-generic collection, so Cast<string> is needed before LINQ
        // sorting with the default string comparer.
        return PrinterSettings.InstalledPrinters.Cast<string>().OrderBy(x => x).ToList();
    }
}
