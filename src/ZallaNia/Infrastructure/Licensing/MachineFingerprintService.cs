/*
 * Derives an identifier for the current Windows machine. The machine name and the processor,
 * motherboard and disk values read through WMI are joined, hashed with SHA-256 and shortened into
 * a grouped code. Unreadable WMI values are dropped rather than causing a failure, so the result
 * changes whenever a component switches between readable and unreadable.
 */
using System;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using ZallaNia.Models;

namespace ZallaNia.Infrastructure.Licensing
{
    public sealed class MachineFingerprintService
    {
        public MachineIdentity GetCurrentMachineIdentity()
        {
            var machineName = Environment.MachineName;
            var cpuId = SafeReadWmiValue("Processor", "ProcessorId");
            var motherboardSerial = SafeReadWmiValue("BaseBoard", "SerialNumber");
            var diskSerial = SafeReadWmiValue("DiskDrive", "SerialNumber");

            // Blank parts are skipped, so if every WMI read fails the source is just the machine
            // name. The order is fixed: name, processor, board, disk.
            var source = string.Join(
                "|",
                new[] { machineName, cpuId, motherboardSerial, diskSerial }.Where(value => !string.IsNullOrWhiteSpace(value)));
            var hash = ComputeSha256(source);

            return new MachineIdentity
            {
                MachineName = machineName,
                FingerprintHash = hash,
                MachineCode = FormatMachineCode(hash)
            };
        }

        /// <summary>
        /// Returns the trimmed value from the first instance whose property is non-blank, or an
        /// empty string when none has one or any WMI error occurs.
        /// </summary>
        private static string SafeReadWmiValue(string className, string propertyName)
        {
            try
            {
                using var searcher = new ManagementObjectSearcher($"SELECT {propertyName} FROM Win32_{className}");
                foreach (ManagementObject managementObject in searcher.Get())
                {
                    var value = Convert.ToString(managementObject[propertyName]);
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        return value.Trim();
                    }
                }
            }
            catch
            {
                // WMI is best-effort.
            }

            return string.Empty;
        }

        /// <summary>
        /// Produces 64 lowercase hex characters: 32 hash bytes, each written as two digits by "x2".
        /// </summary>
        private static string ComputeSha256(string value)
        {
            using var sha256 = SHA256.Create();
            var bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty));
            var builder = new StringBuilder(bytes.Length * 2);
            foreach (var item in bytes)
            {
                builder.Append(item.ToString("x2"));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Uses the first 20 hex characters in four dash-separated groups of five, so a hash
        /// starting 0123456789abcdef0123 yields 01234-56789-abcde-f0123. Blank or shorter input
        /// gives the placeholder text.
        /// </summary>
        private static string FormatMachineCode(string hash)
        {
            if (string.IsNullOrWhiteSpace(hash) || hash.Length < 20)
            {
                return "UNAVAILABLE";
            }

            return $"{hash.Substring(0, 5)}-{hash.Substring(5, 5)}-{hash.Substring(10, 5)}-{hash.Substring(15, 5)}";
        }
    }
}
