/*
 * Checks a license key against an embedded RSA public key and then against the running product,
 * version and machine, returning a result object instead of throwing. The key is split into an
 * encoded payload and a signature, and the signature is verified over the encoded payload. Only
 * after that is the payload deserialized and its fields compared. Each failed check returns at
 * once with its own message, so the first failing step decides what the caller sees.
 */
using System;
using ZallaNia.Licensing.Models;
using ZallaNia.Licensing.Services;
using ZallaNia.Models;
using ZallaNia.Services;

namespace ZallaNia.Infrastructure.Licensing
{
    public sealed class LicenseVerificationService
    {
        /// <summary>
        /// Public RSA key in the XML RSAKeyValue layout, passed to the signature check; keys signed
        /// with a different key pair fail at that step.
        /// </summary>
        private const string PublicKeyXml =
            "<RSAKeyValue><Modulus>36zDFI9c7xw6zM0WiMuRVcnL4WVoEiImkL8ayYzPeI+ZdQiS1x+4bcgTQ+V3nOP6SdvL8VL2+QyotfJ6a3sj7l9iK6r9bqNtxXyt0iyPz+McKr5d8R4hWyjNO6Kp4riq/CEUlJ5IjtRo6t/PYjTzaL5Lt7mcln3sodv3xCE4Pdr5g4WpqHf4WlBYXyY03s6WQ8ZkdAOIviI0J0ULxk4AeJbN6eJ8hXo2T4q5d0eER3F94MTvt6OTV1gW07/fS1PeQ2w1rpiEV/4tZ6Dr+v3oMFcxJgcaElLOKjGZK0MXg0bWw/qS+IX7h6gJ45d2ol7hS9S+HXLh0A4mrzCYSw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        public LicenseValidationResult Validate(string licenseKey, string expectedMachineCode)
        {
            if (string.IsNullOrWhiteSpace(licenseKey))
            {
                return Fail("License key is empty.");
            }

            if (!LicenseKeyService.TryParse(licenseKey, out var encodedPayload, out var signature))
            {
                return Fail("License key format invalid.");
            }

            // The signature is checked over the still-encoded payload before deserializing, so
            // altered payload text is rejected before any of its content is read.
            if (!LicenseSignatureService.Verify(encodedPayload, signature, PublicKeyXml))
            {
                return Fail("License signature invalid.");
            }

            LicensePayload payload;
            // Any exception from deserialization becomes a failed result, so malformed payloads
            // are reported through the result and never escape Validate.
            try
            {
                payload = LicenseSerializationService.Deserialize(encodedPayload);
            }
            catch
            {
                return Fail("License payload invalid.");
            }

            if (!string.Equals(payload.ProductName, "ZallaNia", StringComparison.Ordinal))
            {
                return Fail("License product mismatch.");
            }

            // Product name and version compare ordinally and case-sensitively, so a key issued for
            // any other version string fails here.
            if (!string.Equals(payload.ProductVersion, ProductMetadata.ProductVersion, StringComparison.Ordinal))
            {
                return Fail("License version mismatch.");
            }

            // Binds the key to one machine: the payload's machine code must equal the caller's
            // code exactly, case included.
            if (!string.Equals(payload.MachineCode, expectedMachineCode, StringComparison.Ordinal))
            {
                return Fail("License machine mismatch.");
            }

            // Only the license type ignores case, so "machine" passes too; the success result
            // keeps the payload's own spelling.
            if (!string.Equals(payload.LicenseType, "Machine", StringComparison.OrdinalIgnoreCase))
            {
                return Fail("License type unsupported.");
            }

            return new LicenseValidationResult
            {
                IsValid = true,
                LicenseType = payload.LicenseType,
                Message = "Licensed."
            };
        }

        /// <summary>
        /// Failure results leave LicenseType unset.
        /// </summary>
        private static LicenseValidationResult Fail(string message)
        {
            return new LicenseValidationResult
            {
                IsValid = false,
                Message = message
            };
        }
    }
}
