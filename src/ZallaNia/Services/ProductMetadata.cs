/*
 * Constant product name and version strings, which are compiled directly into any code that reads
 * them.
 */
namespace ZallaNia.Services
{
    public static class ProductMetadata
    {
        public const string ProductName = "PelviTor Restaurant POS";
        public const string ProductVersion = "1.0.0";
    }
}
