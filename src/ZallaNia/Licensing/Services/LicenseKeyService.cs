/*
 * Builds and reads a text license key made of a prefix part plus base64url forms of the payload's
 * UTF-8 JSON and of the signature bytes. Create checks its inputs and formats the parts with the
 * KeyFormat string. TryParse first normalizes the key, then expects exactly three '.'-separated
 * parts whose first part matches KeyPrefix exactly. Base64url output has no '.', so the encoded
 * segments never add extra parts.
 */
using System;
using System.Text;
using Resources;

namespace ZallaNia.Licensing.Services
{
    public static class LicenseKeyService
    {
        public static string Create(string payloadJson, byte[] signature)
        {
            if (string.IsNullOrWhiteSpace(payloadJson))
                throw new ArgumentException(StringTable.PayloadRequiredMessage(), StringTable.PayloadJsonParameter());

            if (signature == null || signature.Length == 0)
                throw new ArgumentException(StringTable.SignatureRequiredMessage(), StringTable.SignatureParameter());

            byte[] payloadBytes = Encoding.UTF8.GetBytes(payloadJson);
            return string.Format(StringTable.KeyFormat(), StringTable.KeyPrefix(), EncodeBase64Url(payloadBytes), EncodeBase64Url(signature));
        }

        public static bool TryParse(string licenseKey, out string payloadJson, out byte[] signature)
        {
            payloadJson = null;
            signature = null;

            string normalized = NormalizeLicenseKey(licenseKey);
            // An empty normalized key splits into a single part, so it fails the length check.
            string[] parts = normalized.Split('.');
            if (parts.Length != 3 || !string.Equals(parts[0], StringTable.KeyPrefix(), StringComparison.Ordinal))
                return false;

            try
            {
                payloadJson = Encoding.UTF8.GetString(DecodeBase64Url(parts[1]));
                signature = DecodeBase64Url(parts[2]);
                // An empty payload or signature segment decodes to zero bytes, and this check
                // rejects it.
                return payloadJson.Length > 0 && signature.Length > 0;
            }
            catch
            {
                payloadJson = null;
                signature = null;
                return false;
            }
        }

        /// <summary>
        /// Removes every whitespace character, including ones inside the key, so "ab c\n" becomes
        /// "abc". Null or blank input gives an empty string.
        /// </summary>
        public static string NormalizeLicenseKey(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return string.Empty;

            var sb = new StringBuilder(value.Length);
            foreach (char ch in value)
            {
                if (!char.IsWhiteSpace(ch))
                    sb.Append(ch);
            }

            return sb.ToString().Trim();
        }

        private static string EncodeBase64Url(byte[] value)
        {
            // Trimming the padding leaves a length that is never 1 mod 4. For example, 1 byte
            // gives 2 characters and 2 bytes give 3.
            return Convert.ToBase64String(value)
                .TrimEnd('=')
                .Replace('+', '-')
                .Replace('/', '_');
        }

        private static byte[] DecodeBase64Url(string value)
        {
            string normalized = value
                .Replace('-', '+')
                .Replace('_', '/');

            // Restores the padding that was trimmed, by remainder: 2 takes DoublePadding and 3
            // takes SinglePadding. A remainder of 1 cannot come from any byte count, so it throws.
            switch (normalized.Length % 4)
            {
                case 2:
                    normalized += StringTable.DoublePadding();
                    break;
                case 3:
                    normalized += StringTable.SinglePadding();
                    break;
                case 0:
                    break;
                default:
                    throw new FormatException(StringTable.InvalidBase64UrlMessage());
            }

            return Convert.FromBase64String(normalized);
        }
    }
}
