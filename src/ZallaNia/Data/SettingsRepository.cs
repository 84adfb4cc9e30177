/*
 * Stores application settings, order numbering and single-row license and trial records in a
 * database, opening a new connection from the factory for every read or write. Settings are
 * key/value rows: each getter loads the whole table into a case-insensitive dictionary and
 * converts entries, falling back to defaults, while each setter upserts one key. License and trial
 * data live in the row with Id 1. Reads return an empty object carrying that id when the row is
 * absent, and saves run an update on that row only. Null strings are written as empty strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ZallaNia.Models;

namespace ZallaNia.Data
{
    public sealed class SettingsRepository
    {
        /// <summary>
        /// Every database method gets its own open connection from this factory and disposes it
        /// before returning, so no connection is held between calls.
        /// </summary>
        private readonly DbConnectionFactory _connectionFactory;

        public SettingsRepository(DbConnectionFactory connectionFactory)
        {
            this._connectionFactory = connectionFactory;
        }

        public AppSettings GetAppSettings()
        {
            // One query reads every setting. Missing keys fall back to a tax rate of 0 and empty
            // printer names and footer.
            var values = LoadSettings();

            // AutoPrintKitchenTicket is true only for the exact text "True", which matches what
            // SaveAppSettings writes. The comparison is case-sensitive, so a stored "true" reads
            // as false.
            return new AppSettings
            {
                TaxRatePercent = GetDecimal(values, "TaxRatePercent", 0m),
                ReceiptPrinterName = GetString(values, "ReceiptPrinterName"),
                KitchenPrinterName = GetString(values, "KitchenPrinterName"),
                ReceiptFooter = GetString(values, "ReceiptFooter"),
                AutoPrintKitchenTicket = GetString(values, "AutoPrintKitchenTicket") == "True"
            };
        }

        public void SaveAppSettings(AppSettings settings)
        {
            // Written in invariant culture with two decimals, so 8.5 is stored as "8.50" and 7.126
            // as "7.13". GetDecimal parses with the same culture, so the machine's locale cannot
            // change the decimal separator.
            SaveSetting("TaxRatePercent", settings.TaxRatePercent.ToString("0.00", CultureInfo.InvariantCulture));
            // A null is stored as an empty string, and GetString returns it unchanged, so a null
            // that is saved comes back as empty.
            SaveSetting("ReceiptPrinterName", settings.ReceiptPrinterName ?? string.Empty);
            SaveSetting("KitchenPrinterName", settings.KitchenPrinterName ?? string.Empty);
            SaveSetting("ReceiptFooter", settings.ReceiptFooter ?? string.Empty);
            // Each of these five writes opens its own connection and runs its own statement.
            SaveSetting("AutoPrintKitchenTicket", settings.AutoPrintKitchenTicket ? "True" : "False");
        }

        public int GetNextOrderSequence()
        {
            // Defaults to 1001 when the key is missing or cannot be parsed. The cast to int
            // truncates, so a stored "1001.9" yields 1001.
            var sequence = (int)GetDecimal(LoadSettings(), "OrderSequence", 1001m);
            // The stored value moves one past the returned number: the first call returns 1001 and
            // stores "1002", and the next returns 1002.
            SaveSetting("OrderSequence", (sequence + 1).ToString(CultureInfo.InvariantCulture));
            return sequence;
        }

        public int GetTrialDailyLimit()
        {
            // Defaults to 25 orders when unset or unparsable, and any fraction is truncated by the
            // cast.
            return (int)GetDecimal(LoadSettings(), "TrialOrderLimit", 25m);
        }

        public LicenseInfo GetLicenseInfo()
        {
            using (var connection = _connectionFactory.CreateOpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT Id, InstalledLicenseKey, CustomerName, LicenseType, ActivatedUtc FROM LicenseInfo WHERE Id = 1;";

                using (var reader = command.ExecuteReader())
                {
                    // With no row for Id 1, only the id is set and every other property keeps its
                    // default.
                    if (!reader.Read())
                    {
                        return new LicenseInfo { LicenseInfoId = 1 };
                    }

                    return new LicenseInfo
                    {
                        LicenseInfoId = reader.GetInt32(0),
                        InstalledLicenseKey = reader.GetString(1),
                        CustomerName = reader.GetString(2),
                        LicenseType = reader.GetString(3),
                        ActivatedUtc = reader.GetString(4)
                    };
                }
            }
        }

        public void SaveLicenseInfo(LicenseInfo licenseInfo)
        {
            using (var connection = _connectionFactory.CreateOpenConnection())
            using (var command = connection.CreateCommand())
            {
                // This only updates row 1 and inserts nothing, so if that row does not exist the
                // call changes nothing.
                command.CommandText = "UPDATE LicenseInfo SET InstalledLicenseKey = @key, CustomerName = @name, LicenseType = @type, ActivatedUtc = @activated WHERE Id = 1;";
                command.Parameters.AddWithValue("@key", licenseInfo.InstalledLicenseKey ?? string.Empty);
                command.Parameters.AddWithValue("@name", licenseInfo.CustomerName ?? string.Empty);
                command.Parameters.AddWithValue("@type", licenseInfo.LicenseType ?? string.Empty);
                command.Parameters.AddWithValue("@activated", licenseInfo.ActivatedUtc ?? string.Empty);
                command.ExecuteNonQuery();
            }
        }

        public TrialInfo GetTrialInfo()
        {
            using (var connection = _connectionFactory.CreateOpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT Id, FirstRunUtc, DailyCounterDateUtc, DailyCompletedOrderCount, LastShownUtc FROM TrialInfo WHERE Id = 1;";

                using (var reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        // Same fallback as the license read: an object whose only set property is
                        // the id.
                        return new TrialInfo { TrialInfoId = 1 };
                    }

                    return new TrialInfo
                    {
                        TrialInfoId = reader.GetInt32(0),
                        FirstRunUtc = reader.GetString(1),
                        DailyCounterDateUtc = reader.GetString(2),
                        DailyCompletedOrderCount = reader.GetInt32(3),
                        LastShownUtc = reader.GetString(4)
                    };
                }
            }
        }

        public void SaveTrialInfo(TrialInfo trialInfo)
        {
            using (var connection = _connectionFactory.CreateOpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "UPDATE TrialInfo SET FirstRunUtc = @first, DailyCounterDateUtc = @day, DailyCompletedOrderCount = @count, LastShownUtc = @shown WHERE Id = 1;";
                command.Parameters.AddWithValue("@first", trialInfo.FirstRunUtc ?? string.Empty);
                command.Parameters.AddWithValue("@day", trialInfo.DailyCounterDateUtc ?? string.Empty);
                // The count is an int, so it needs no null fallback, unlike the string columns.
                command.Parameters.AddWithValue("@count", trialInfo.DailyCompletedOrderCount);
                command.Parameters.AddWithValue("@shown", trialInfo.LastShownUtc ?? string.Empty);
                command.ExecuteNonQuery();
            }
        }

        private Dictionary<string, string> LoadSettings()
        {
            // Because keys are case-insensitive, a row keyed "taxratepercent" satisfies a lookup
            // for "TaxRatePercent".
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            using (var connection = _connectionFactory.CreateOpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT SettingKey, SettingValue FROM AppSettings;";

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Assigning through the indexer instead of calling Add means keys that
                        // differ only in case do not throw. The row read last wins.
                        values[reader.GetString(0)] = reader.GetString(1);
                    }
                }
            }

            return values;
        }

        private void SaveSetting(string key, string value)
        {
            using (var connection = _connectionFactory.CreateOpenConnection())
            using (var command = connection.CreateCommand())
            {
                // This is an upsert: it inserts a new key or replaces the value of an existing
                // one. The ON CONFLICT target needs SettingKey to be unique in the table.
                command.CommandText = "INSERT INTO AppSettings (SettingKey, SettingValue) VALUES (@key, @value) ON CONFLICT(SettingKey) DO UPDATE SET SettingValue = excluded.SettingValue;";
                command.Parameters.AddWithValue("@key", key);
                command.Parameters.AddWithValue("@value", value);
                command.ExecuteNonQuery();
            }
        }

        private static string GetString(Dictionary<string, string> values, string key)
        {
            // A missing key yields an empty string rather than null, so callers compare or display
            // the result without a null check.
            if (!values.ContainsKey(key))
            {
                return string.Empty;
            }

            return values[key];
        }

        private static decimal GetDecimal(Dictionary<string, string> values, string key, decimal defaultValue)
        {
            decimal result;

            // NumberStyles.Any accepts surrounding whitespace, signs, thousands separators and
            // exponents. For example, " 1,250.5 " parses to 1250.5. Text that fails to parse, such
            // as "abc", returns the default just as a missing key does.
            if (!values.ContainsKey(key) || !decimal.TryParse(values[key], NumberStyles.Any, CultureInfo.InvariantCulture, out result))
            {
                return defaultValue;
            }

            return result;
        }
    }
}
