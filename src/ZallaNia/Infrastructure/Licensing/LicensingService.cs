/*
 * Combines machine identity, trial status and the stored license into the app's runtime licensing
 * view, and stores license keys that pass validation. Both methods read the current machine code
 * and pass it to LicenseVerificationService.Validate. A stored key therefore counts only if it
 * still validates for this machine and product version each time the state is read. Activation
 * writes through SettingsRepository only after validation succeeds, so a rejected key leaves
 * stored data unchanged.
 */
using ZallaNia.Data;
using ZallaNia.Licensing.Services;
using ZallaNia.Models;
using ZallaNia.Services;

namespace ZallaNia.Infrastructure.Licensing
{
    public sealed class LicensingService
    {
        private readonly SettingsRepository _settingsRepository;
        private readonly TrialService _trialService;
        private readonly MachineFingerprintService _machineFingerprintService;
        private readonly LicenseVerificationService _licenseVerificationService;

        public LicensingService(
            SettingsRepository settingsRepository,
            TrialService trialService,
            MachineFingerprintService machineFingerprintService,
            LicenseVerificationService licenseVerificationService)
        {
            _settingsRepository = settingsRepository;
            _trialService = trialService;
            _machineFingerprintService = machineFingerprintService;
            _licenseVerificationService = licenseVerificationService;
        }

        /// <summary>
        /// Rebuilds the state on every call. When the stored key is empty or no longer matches the
        /// machine or version, IsLicensed is false and StatusMessage falls back to the trial's own
        /// message. The trial status is read and stored in both cases.
        /// </summary>
        public RuntimeLicenseState GetRuntimeState()
        {
            var machine = _machineFingerprintService.GetCurrentMachineIdentity();
            var trial = _trialService.GetStatus();
            var info = _settingsRepository.GetLicenseInfo();
            // Validate turns a null or whitespace key into a failed result ("License key is
            // empty."), so having no installed key gives an unlicensed state rather than an
            // exception.
            var validation = _licenseVerificationService.Validate(info.InstalledLicenseKey, machine.MachineCode);
            return new RuntimeLicenseState
            {
                IsLicensed = validation.IsValid,
                StatusMessage = validation.IsValid ? "Licensed" : trial.StatusMessage,
                InstalledLicenseKey = info.InstalledLicenseKey,
                ProductVersion = ProductMetadata.ProductVersion,
                MachineIdentity = machine,
                TrialStatus = trial,
                ValidationResult = validation,
                LicenseInfo = info
            };
        }

        public ActivationResult Activate(string licenseKey, string customerName)
        {
            var machine = _machineFingerprintService.GetCurrentMachineIdentity();
            // The key is validated as the user typed it; normalization is applied only to the copy
            // that gets stored.
            var validation = _licenseVerificationService.Validate(licenseKey, machine.MachineCode);
            if (!validation.IsValid)
            {
                return new ActivationResult
                {
                    Success = false,
                    Message = validation.Message
                };
            }

            // Stores the normalized key with the fixed id 1 and the type "Machine", which is the
            // only type Validate accepts. A null customer name becomes an empty string, and the
            // activation time is written as a UTC ISO 8601 round-trip ("o") string.
            _settingsRepository.SaveLicenseInfo(new LicenseInfo
            {
                LicenseInfoId = 1,
                InstalledLicenseKey = LicenseKeyService.NormalizeLicenseKey(licenseKey),
                CustomerName = customerName ?? string.Empty,
                LicenseType = "Machine",
                ActivatedUtc = System.DateTime.UtcNow.ToString("o")
            });

            return new ActivationResult
            {
                Success = true,
                Message = "License activated."
            };
        }
    }
}
