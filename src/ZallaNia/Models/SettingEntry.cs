/*
 * One key/value setting pair, with both key and value held as strings.
 */
namespace ZallaNia.Models
{
    public sealed class SettingEntry
    {
        public string SettingKey { get; set; }
        public string SettingValue { get; set; }
    }
}
