/*
 * Declares the license body as a data contract: DataContractJsonSerializer writes these six string
 * members under the given JSON names in Order 1 to 6. Reading JSON that lacks any of the four
 * IsRequired members fails. The dates are kept as plain strings and are never parsed here.
 */
using System.Runtime.Serialization;

namespace ZallaNia.Licensing.Models
{
    [DataContract]
    public sealed class LicensePayload
    {
        [DataMember(Order = 1, Name = "productName", IsRequired = true)]
        public string ProductName { get; set; }

        [DataMember(Order = 2, Name = "productVersion", IsRequired = true)]
        public string ProductVersion { get; set; }

        [DataMember(Order = 3, Name = "machineCode", IsRequired = true)]
        public string MachineCode { get; set; }

        [DataMember(Order = 4, Name = "licenseType", IsRequired = true)]
        public string LicenseType { get; set; }

        [DataMember(Order = 5, Name = "customerName")]
        public string CustomerName { get; set; }

        [DataMember(Order = 6, Name = "issueDateUtc")]
        public string IssueDateUtc { get; set; }
    }
}
