/*
 * Holds fourteen fixed strings packed into one byte array, which the static constructor converts
 * once in place by XORing each byte with its own index and with 170. Each public accessor decodes
 * its own UTF-8 slice on its first call, caches the result in decodedStrings at a fixed slot, and
 * returns the cached string after that. The slices are contiguous: each offset equals the previous
 * offset plus its length, from 0 through 211, and the last slice ends at byte 217.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Resources
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class StringTable
    {
        /// <summary>
        /// Holds the converted UTF-8 bytes once the static constructor has run. Because the field
        /// is internal, other code in the assembly could still change it before a slice is decoded.
        /// </summary>
        internal static byte[] encodedBytes;

        /// <summary>
        /// Cache indexed 0 to 13, one slot per accessor. A null slot means that string has not been
        /// decoded yet.
        /// </summary>
        internal static string[] decodedStrings;

        /// <summary>
        /// Decodes bytes offset through offset+length-1 as UTF-8 and stores the result at the given
        /// slot. If two threads make the first call at the same time, each decodes the same bytes
        /// and writes an equal string.
        /// </summary>
        private static string GetString(int index, int offset, int length)
        {
            string str = Encoding.UTF8.GetString(encodedBytes, offset, length);
            decodedStrings[index] = str;
            return str;
        }

        public static string PayloadRequiredMessage()
        {
            string str;
            // Assigns and tests in a single step, so a cached string is returned without decoding
            // again.
            if ((str = decodedStrings[0]) == null)
            {
                str = GetString(0, 0, 28);
            }
            return str;
        }

        public static string PayloadJsonParameter()
        {
            string str;
            if ((str = decodedStrings[1]) == null)
            {
                str = GetString(1, 28, 11);
            }
            return str;
        }

        public static string SignatureRequiredMessage()
        {
            string str;
            if ((str = decodedStrings[2]) == null)
            {
                str = GetString(2, 39, 30);
            }
            return str;
        }

        public static string SignatureParameter()
        {
            string str;
            if ((str = decodedStrings[3]) == null)
            {
                str = GetString(3, 69, 9);
            }
            return str;
        }

        public static string KeyFormat()
        {
            string str;
            if ((str = decodedStrings[4]) == null)
            {
                str = GetString(4, 78, 11);
            }
            return str;
        }

        public static string KeyPrefix()
        {
            string str;
            if ((str = decodedStrings[5]) == null)
            {
                str = GetString(5, 89, 7);
            }
            return str;
        }

        public static string DoublePadding()
        {
            string str;
            if ((str = decodedStrings[6]) == null)
            {
                str = GetString(6, 96, 2);
            }
            return str;
        }

        public static string SinglePadding()
        {
            string str;
            if ((str = decodedStrings[7]) == null)
            {
                str = GetString(7, 98, 1);
            }
            return str;
        }

        public static string InvalidBase64UrlMessage()
        {
            string str;
            if ((str = decodedStrings[8]) == null)
            {
                // Longest slice: 43 bytes starting at 99, ending where the next slice begins at
                // 142.
                str = GetString(8, 99, 43);
            }
            return str;
        }

        public static string PayloadParameter()
        {
            string str;
            if ((str = decodedStrings[9]) == null)
            {
                str = GetString(9, 142, 7);
            }
            return str;
        }

        public static string PayloadJsonRequiredMessage()
        {
            string str;
            if ((str = decodedStrings[10]) == null)
            {
                str = GetString(10, 149, 33);
            }
            return str;
        }

        public static string JsonParameter()
        {
            string str;
            if ((str = decodedStrings[11]) == null)
            {
                str = GetString(11, 182, 4);
            }
            return str;
        }

        public static string SignPayloadRequiredMessage()
        {
            string str;
            if ((str = decodedStrings[12]) == null)
            {
                str = GetString(12, 186, 25);
            }
            return str;
        }

        public static string HashAlgorithm()
        {
            string str;
            if ((str = decodedStrings[13]) == null)
            {
                str = GetString(13, 211, 6);
            }
            return str;
        }

        static StringTable()
        {
            // Size 14 matches the slot indices 0 to 13 used by the accessors.
            StringTable.decodedStrings = new string[14];
            StringTable.encodedBytes = new byte[] { 230, 194, 203, 204, 192, 220, 201, 141, 210, 194, 217, 205, 201, 198, 192, 133, 211, 200, 152, 203, 219, 206, 201, 212, 192, 214, 212, 159, 198, 214, 205, 217, 229, 234, 236, 195, 253, 224, 226, 193, 235, 224, 229, 239, 245, 226, 164, 246, 243, 252, 246, 248, 234, 234, 238, 248, 178, 250, 227, 177, 228, 242, 229, 224, 131, 153, 141, 141, 192, 156, 133, 138, 140, 130, 148, 148, 148, 130, 159, 213, 135, 213, 131, 200, 131, 209, 135, 207, 143, 188, 163, 163, 166, 184, 167, 196, 247, 246, 245, 133, 167, 172, 169, 163, 177, 166, 224, 170, 163, 190, 228, 181, 187, 162, 180, 182, 191, 187, 252, 180, 161, 243, 190, 190, 162, 247, 162, 180, 70, 66, 76, 9, 108, 78, 95, 72, 20, 23, 117, 83, 74, 9, 84, 68, 67, 87, 87, 88, 90, 115, 85, 94, 87, 93, 67, 84, 22, 71, 85, 76, 102, 100, 105, 109, 46, 69, 95, 66, 76, 35, 105, 114, 38, 117, 97, 116, 111, 114, 106, 124, 122, 49, 118, 110, 125, 125, 64, 112, 111, 123, 123, 116, 14, 75, 34, 58, 33, 33, 76, 4, 17, 67, 18, 4, 23, 18, 13, 23, 31, 31, 86, 42, 54, 62, 78, 72, 68 };
            for (int i = 0; i < StringTable.encodedBytes.Length; i++)
            {
                // The XOR is done on an int and then cast to byte, so only the low 8 bits of the
                // index take effect. For example, index 256 acts like index 0.
                StringTable.encodedBytes[i] = (byte)(StringTable.encodedBytes[i] ^ i ^ 170);
            }
        }
    }
}
