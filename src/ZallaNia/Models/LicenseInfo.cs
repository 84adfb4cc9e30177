/*
 * Holds one installed license record, with its activation time kept as a string rather than a
 * DateTime.
 */
namespace ZallaNia.Models
{
    public sealed class LicenseInfo
    {
        public int LicenseInfoId { get; set; }
        public string InstalledLicenseKey { get; set; }
        public string CustomerName { get; set; }
        public string LicenseType { get; set; }
        public string ActivatedUtc { get; set; }
    }
}
