/*
 * Converts a LicensePayload to and from JSON text with DataContractJsonSerializer, going through a
 * MemoryStream in UTF-8. Verify checks the exact UTF-8 bytes of a JSON string, so JSON produced
 * again from a payload object only verifies if it matches the signed text byte for byte.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using ZallaNia.Licensing.Models;
using Resources;

namespace ZallaNia.Licensing.Services
{
    public static class LicenseSerializationService
    {
        public static string Serialize(LicensePayload payload)
        {
            if (payload == null)
                throw new ArgumentNullException(StringTable.PayloadParameter());

            // A new serializer is built on each call, so no state is shared between calls.
            var serializer = new DataContractJsonSerializer(typeof(LicensePayload));
            using (MemoryStream ms = new MemoryStream())
            {
                serializer.WriteObject(ms, payload);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        public static LicensePayload Deserialize(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                throw new ArgumentException(StringTable.PayloadJsonRequiredMessage(), StringTable.JsonParameter());

            var serializer = new DataContractJsonSerializer(typeof(LicensePayload));
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                // Missing required members or malformed JSON cause the serializer's exception to
                // propagate, because nothing here catches it.
                return (LicensePayload)serializer.ReadObject(ms);
            }
        }
    }
}
