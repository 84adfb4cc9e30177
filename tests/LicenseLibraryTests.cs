/*
 * Tests the license library on its own: creating and parsing keys, RSA signing and verifying, and
 * payload JSON serialization. A key has three dot-separated parts, and whitespace put around or
 * inside it must not stop it from parsing. Bad input is refused in two ways: TryParse and Verify
 * return false, while Create, Sign and the serializer throw.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using Xunit;
using ZallaNia.Licensing.Models;
using ZallaNia.Licensing.Services;

namespace ZallaNia.Tests
{
    public class LicenseLibraryTests
    {
        private const string Json = "{\"productName\":\"Sample\"}";
        /// <summary>
        /// Arbitrary non-empty signature bytes that must come back byte for byte after a round
        /// trip.
        /// </summary>
        private static readonly byte[] Signature = { 251, 255, 0, 62, 63, 7 };

        [Fact]
        public void Created_key_parses_back_even_when_wrapped_across_lines()
        {
            var key = LicenseKeyService.Create(Json, Signature);

            Assert.Equal(3, key.Split('.').Length);
            // A leading space, a run of CR, LF, tab and space inserted inside the key, and a
            // trailing newline are all ignored by TryParse.
            Assert.True(LicenseKeyService.TryParse(" " + key.Insert(12, "\r\n\t ") + "\n", out var json, out var signature));
            Assert.Equal(Json, json);
            Assert.Equal(Signature, signature);
            // Normalizing removes the inserted whitespace and gives back the exact key, and it
            // turns null into an empty string.
            Assert.Equal(key, LicenseKeyService.NormalizeLicenseKey(key.Insert(5, " \n")));
            Assert.Equal(string.Empty, LicenseKeyService.NormalizeLicenseKey(null));
        }

        [Fact]
        public void Malformed_keys_are_refused_and_empty_parts_cannot_be_created()
        {
            var parts = LicenseKeyService.Create(Json, Signature).Split('.');

            // Each of these is refused: null, empty, too few or too many parts, a stray leading
            // character, an empty middle part, a one-character last part, and a middle part of
            // characters outside the key's encoding.
            foreach (var key in new[]
            {
                null,
                "",
                parts[0] + "." + parts[1],
                string.Join(".", parts) + ".x",
                "X" + string.Join(".", parts),
                parts[0] + ".." + parts[2],
                parts[0] + "." + parts[1] + ".A",
                parts[0] + ".!!!!." + parts[2],
            })
            {
                Assert.False(LicenseKeyService.TryParse(key, out _, out _));
            }

            // Creation refuses whitespace-only text and an empty signature with ArgumentException.
            Assert.Throws<ArgumentException>(() => LicenseKeyService.Create(" ", Signature));
            Assert.Throws<ArgumentException>(() => LicenseKeyService.Create(Json, new byte[0]));
        }

        [Fact]
        public void Signature_verifies_only_the_signed_text_with_the_matching_public_key()
        {
            using var pair = new RSACryptoServiceProvider(2048);
            using var other = new RSACryptoServiceProvider(2048);
            var publicKey = pair.ToXmlString(false);

            // Signing uses the private-key XML, and verifying uses only the public half of the
            // same pair.
            var signature = LicenseSignatureService.Sign(Json, pair.ToXmlString(true));

            Assert.True(LicenseSignatureService.Verify(Json, signature, publicKey));
            // One changed character, the public key of another pair, a null signature or blank
            // text each make Verify return false rather than throw.
            Assert.False(LicenseSignatureService.Verify(Json.Replace("Sample", "Sampl3"), signature, publicKey));
            Assert.False(LicenseSignatureService.Verify(Json, signature, other.ToXmlString(false)));
            Assert.False(LicenseSignatureService.Verify(Json, null, publicKey));
            Assert.False(LicenseSignatureService.Verify(" ", signature, publicKey));
            Assert.Throws<ArgumentException>(() => LicenseSignatureService.Sign("", pair.ToXmlString(true)));
        }

        [Fact]
        public void Payload_round_trips_in_member_order_and_a_missing_required_member_is_refused()
        {
            var payload = new LicensePayload { ProductName = "ZallaNia", ProductVersion = "1.0.0", MachineCode = "ABCDE-12345", LicenseType = "Machine", CustomerName = "Diner" };

            var json = LicenseSerializationService.Serialize(payload);
            var back = LicenseSerializationService.Deserialize(json);

            // Member names are camel case and appear in declaration order, starting with
            // productName, productVersion and machineCode.
            Assert.StartsWith("{\"productName\":\"ZallaNia\",\"productVersion\":\"1.0.0\",\"machineCode\"", json);
            // IssueDateUtc is never set, so it comes back as null.
            Assert.Equal(new[] { "ZallaNia", "1.0.0", "ABCDE-12345", "Machine", "Diner", null },
                new[] { back.ProductName, back.ProductVersion, back.MachineCode, back.LicenseType, back.CustomerName, back.IssueDateUtc });
            // JSON without licenseType is refused with SerializationException instead of giving a
            // payload with that member left unset.
            Assert.Throws<SerializationException>(() => LicenseSerializationService.Deserialize("{\"productName\":\"ZallaNia\",\"productVersion\":\"1.0.0\",\"machineCode\":\"X\"}"));
            Assert.Throws<ArgumentException>(() => LicenseSerializationService.Deserialize(""));
            Assert.Throws<ArgumentNullException>(() => LicenseSerializationService.Serialize(null));
        }
    }
}
