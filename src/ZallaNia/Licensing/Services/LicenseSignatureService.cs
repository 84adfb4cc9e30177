/*
 * Signs and checks the UTF-8 bytes of a JSON string with RSA keys given as XML, using the hash
 * that the HashAlgorithm string names, mapped to its OID. Sign throws on a blank payload, while
 * Verify returns false for any blank or empty input.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Resources;

namespace ZallaNia.Licensing.Services
{
    public static class LicenseSignatureService
    {
        public static byte[] Sign(string payloadJson, string privateKeyXml)
        {
            if (string.IsNullOrWhiteSpace(payloadJson))
                throw new ArgumentException(StringTable.SignPayloadRequiredMessage(), StringTable.PayloadJsonParameter());

            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                // Signing needs the private parameters in this XML; a key that holds only the
                // public part makes SignData throw.
                rsa.FromXmlString(privateKeyXml);
                byte[] data = Encoding.UTF8.GetBytes(payloadJson);
                return rsa.SignData(data, CryptoConfig.MapNameToOID(StringTable.HashAlgorithm()));
            }
        }

        public static bool Verify(string payloadJson, byte[] signature, string publicKeyXml)
        {
            // Only blank inputs are rejected here. Malformed key XML still throws from
            // FromXmlString below instead of returning false.
            if (string.IsNullOrWhiteSpace(payloadJson) || signature == null || signature.Length == 0 || string.IsNullOrWhiteSpace(publicKeyXml))
                return false;

            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(publicKeyXml);
                byte[] data = Encoding.UTF8.GetBytes(payloadJson);
                return rsa.VerifyData(data, CryptoConfig.MapNameToOID(StringTable.HashAlgorithm()), signature);
            }
        }
    }
}
