/*
 * Holds the SQLite schema as an ordered list of statements that DatabaseInitializer executes one
 * by one on every start. Every CREATE uses IF NOT EXISTS and both inserts use INSERT OR IGNORE, so
 * reruns leave existing tables and rows alone. For the same reason, changing a column list here
 * does not alter a database that already has that table. Tables named in a FOREIGN KEY are created
 * before the tables that reference them, and each fixed-id row insert follows the creation of its
 * table.
 */
namespace ZallaNia.Data
{
    public static class DatabaseSchema
    {
        /// <summary>
        /// Money is stored as REAL, which is binary floating point; the catalog repository reads it
        /// back with GetDecimal. Order lines keep name and price copies beside the menu and
        /// modifier ids, so later edits to MenuItem or ModifierItem do not change stored lines.
        /// AppUser.UserName is UNIQUE under NOCASE, so names that differ only in letter case
        /// collide. MenuItemModifierGroup's composite key allows each group once per item. The
        /// three trailing indexes serve lookups of lines by order, of modifiers by line and of
        /// payments by order.
        /// </summary>
        public static readonly string[] Statements =
        {
            @"CREATE TABLE IF NOT EXISTS Category (
                CategoryId INTEGER PRIMARY KEY AUTOINCREMENT,
                Name TEXT NOT NULL UNIQUE,
                DisplayOrder INTEGER NOT NULL DEFAULT 0,
                IsActive INTEGER NOT NULL DEFAULT 1
            );",
            @"CREATE TABLE IF NOT EXISTS MenuItem (
                MenuItemId INTEGER PRIMARY KEY AUTOINCREMENT,
                CategoryId INTEGER NOT NULL,
                Name TEXT NOT NULL,
                BasePrice REAL NOT NULL,
                IsActive INTEGER NOT NULL DEFAULT 1,
                IsTaxable INTEGER NOT NULL DEFAULT 1,
                DisplayOrder INTEGER NOT NULL DEFAULT 0,
                Description TEXT,
                FOREIGN KEY (CategoryId) REFERENCES Category (CategoryId)
            );",
            @"CREATE TABLE IF NOT EXISTS ModifierGroup (
                ModifierGroupId INTEGER PRIMARY KEY AUTOINCREMENT,
                Name TEXT NOT NULL,
                AllowMultipleSelections INTEGER NOT NULL DEFAULT 0,
                IsRequired INTEGER NOT NULL DEFAULT 0,
                DisplayOrder INTEGER NOT NULL DEFAULT 0,
                IsActive INTEGER NOT NULL DEFAULT 1
            );",
            @"CREATE TABLE IF NOT EXISTS ModifierItem (
                ModifierItemId INTEGER PRIMARY KEY AUTOINCREMENT,
                ModifierGroupId INTEGER NOT NULL,
                Name TEXT NOT NULL,
                PriceAdjustment REAL NOT NULL DEFAULT 0,
                DisplayOrder INTEGER NOT NULL DEFAULT 0,
                IsActive INTEGER NOT NULL DEFAULT 1,
                FOREIGN KEY (ModifierGroupId) REFERENCES ModifierGroup (ModifierGroupId)
            );",
            @"CREATE TABLE IF NOT EXISTS MenuItemModifierGroup (
                MenuItemId INTEGER NOT NULL,
                ModifierGroupId INTEGER NOT NULL,
                DisplayOrder INTEGER NOT NULL DEFAULT 0,
                PRIMARY KEY (MenuItemId, ModifierGroupId),
                FOREIGN KEY (MenuItemId) REFERENCES MenuItem (MenuItemId),
                FOREIGN KEY (ModifierGroupId) REFERENCES ModifierGroup (ModifierGroupId)
            );",
            @"CREATE TABLE IF NOT EXISTS RestaurantTable (
                RestaurantTableId INTEGER PRIMARY KEY AUTOINCREMENT,
                Name TEXT NOT NULL,
                Capacity INTEGER NOT NULL DEFAULT 4,
                DisplayOrder INTEGER NOT NULL DEFAULT 0,
                IsActive INTEGER NOT NULL DEFAULT 1
            );",
            @"CREATE TABLE IF NOT EXISTS Order_Header (
                OrderId INTEGER PRIMARY KEY AUTOINCREMENT,
                OrderType TEXT NOT NULL,
                TableId INTEGER NULL,
                Status TEXT NOT NULL,
                Subtotal REAL NOT NULL DEFAULT 0,
                TaxAmount REAL NOT NULL DEFAULT 0,
                DiscountAmount REAL NOT NULL DEFAULT 0,
                TotalAmount REAL NOT NULL DEFAULT 0,
                CreatedAt TEXT NOT NULL,
                PaidAt TEXT NULL,
                Notes TEXT NULL,
                FOREIGN KEY (TableId) REFERENCES RestaurantTable (RestaurantTableId)
            );",
            @"CREATE TABLE IF NOT EXISTS Order_Line (
                OrderLineId INTEGER PRIMARY KEY AUTOINCREMENT,
                OrderId INTEGER NOT NULL,
                MenuItemId INTEGER NOT NULL,
                MenuItemName TEXT NOT NULL,
                BasePriceSnapshot REAL NOT NULL,
                ModifierTotal REAL NOT NULL DEFAULT 0,
                LineTotal REAL NOT NULL,
                Quantity INTEGER NOT NULL,
                SpecialInstructions TEXT NULL,
                IsTaxable INTEGER NOT NULL DEFAULT 1,
                FOREIGN KEY (OrderId) REFERENCES Order_Header (OrderId),
                FOREIGN KEY (MenuItemId) REFERENCES MenuItem (MenuItemId)
            );",
            @"CREATE TABLE IF NOT EXISTS Order_Line_Modifier (
                OrderLineModifierId INTEGER PRIMARY KEY AUTOINCREMENT,
                OrderLineId INTEGER NOT NULL,
                ModifierItemId INTEGER NOT NULL,
                ModifierName TEXT NOT NULL,
                PriceAdjustmentSnapshot REAL NOT NULL,
                FOREIGN KEY (OrderLineId) REFERENCES Order_Line (OrderLineId),
                FOREIGN KEY (ModifierItemId) REFERENCES ModifierItem (ModifierItemId)
            );",
            @"CREATE TABLE IF NOT EXISTS Payment (
                PaymentId INTEGER PRIMARY KEY AUTOINCREMENT,
                OrderId INTEGER NOT NULL,
                Method TEXT NOT NULL,
                Amount REAL NOT NULL,
                CreatedAt TEXT NOT NULL,
                Reference TEXT NULL,
                FOREIGN KEY (OrderId) REFERENCES Order_Header (OrderId)
            );",
            @"CREATE TABLE IF NOT EXISTS ReceiptRecord (
                ReceiptRecordId INTEGER PRIMARY KEY AUTOINCREMENT,
                OrderId INTEGER NOT NULL,
                PaymentId INTEGER NULL,
                GeneratedAt TEXT NOT NULL,
                ReceiptText TEXT NOT NULL,
                FOREIGN KEY (OrderId) REFERENCES Order_Header (OrderId),
                FOREIGN KEY (PaymentId) REFERENCES Payment (PaymentId)
            );",
            @"CREATE TABLE IF NOT EXISTS AppSetting (
                SettingKey TEXT PRIMARY KEY,
                SettingValue TEXT NOT NULL
            );",
            @"CREATE TABLE IF NOT EXISTS AppUser (
                AppUserId INTEGER PRIMARY KEY AUTOINCREMENT,
                UserName TEXT NOT NULL COLLATE NOCASE UNIQUE,
                DisplayName TEXT NOT NULL,
                PinCode TEXT NOT NULL,
                Role TEXT NOT NULL DEFAULT 'Cashier',
                IsActive INTEGER NOT NULL DEFAULT 1,
                CreatedAt TEXT NOT NULL,
                UpdatedAt TEXT NOT NULL
            );",
            @"CREATE TABLE IF NOT EXISTS CashDrawerSession (
                CashDrawerSessionId INTEGER PRIMARY KEY AUTOINCREMENT,
                OpeningFloat REAL NOT NULL DEFAULT 0,
                OpenedAt TEXT NOT NULL,
                ClosedAt TEXT NULL,
                Notes TEXT NULL
            );",
            @"CREATE TABLE IF NOT EXISTS orders (
                order_id INTEGER PRIMARY KEY AUTOINCREMENT,
                order_number TEXT NOT NULL DEFAULT '',
                order_type INTEGER NOT NULL,
                order_status INTEGER NOT NULL,
                restaurant_table_id INTEGER NULL,
                customer_name TEXT NOT NULL DEFAULT '',
                order_note TEXT NOT NULL DEFAULT '',
                subtotal REAL NOT NULL DEFAULT 0,
                tax_amount REAL NOT NULL DEFAULT 0,
                total REAL NOT NULL DEFAULT 0,
                created_utc TEXT NOT NULL DEFAULT '',
                updated_utc TEXT NOT NULL DEFAULT '',
                closed_utc TEXT NULL,
                opened_utc TEXT NOT NULL DEFAULT CURRENT_TIMESTAMP
            );",
            @"CREATE TABLE IF NOT EXISTS order_items (
                order_item_id INTEGER PRIMARY KEY AUTOINCREMENT,
                order_id INTEGER NOT NULL,
                menu_item_id INTEGER NOT NULL,
                menu_item_name_snapshot TEXT NOT NULL DEFAULT '',
                base_price_snapshot REAL NOT NULL DEFAULT 0,
                quantity INTEGER NOT NULL DEFAULT 1,
                is_taxable INTEGER NOT NULL DEFAULT 1,
                note TEXT NOT NULL DEFAULT '',
                sort_order INTEGER NOT NULL DEFAULT 0,
                line_subtotal REAL NOT NULL DEFAULT 0,
                line_tax REAL NOT NULL DEFAULT 0,
                line_total REAL NOT NULL DEFAULT 0
            );",
            @"CREATE TABLE IF NOT EXISTS order_item_modifiers (
                menu_item_modifier_id INTEGER PRIMARY KEY AUTOINCREMENT,
                order_item_id INTEGER NOT NULL,
                modifier_item_id INTEGER NOT NULL,
                modifier_name_snapshot TEXT NOT NULL DEFAULT '',
                price_adjustment_snapshot REAL NOT NULL DEFAULT 0,
                sort_order INTEGER NOT NULL DEFAULT 0
            );",
            @"CREATE TABLE IF NOT EXISTS payments (
                payment_id INTEGER PRIMARY KEY AUTOINCREMENT,
                order_id INTEGER NOT NULL,
                payment_type INTEGER NOT NULL,
                amount REAL NOT NULL DEFAULT 0,
                reference TEXT NOT NULL DEFAULT '',
                paid_utc TEXT NOT NULL DEFAULT ''
            );",
            @"CREATE TABLE IF NOT EXISTS AppSettings (
                SettingKey TEXT PRIMARY KEY,
                SettingValue TEXT NOT NULL DEFAULT ''
            );",
            // SaveLicenseInfo and SaveTrialInfo only update row Id 1, so that row is created here.
            @"CREATE TABLE IF NOT EXISTS LicenseInfo (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                InstalledLicenseKey TEXT NOT NULL DEFAULT '',
                CustomerName TEXT NOT NULL DEFAULT '',
                LicenseType TEXT NOT NULL DEFAULT '',
                ActivatedUtc TEXT NOT NULL DEFAULT ''
            );",
            @"INSERT OR IGNORE INTO LicenseInfo (Id) VALUES (1);",
            @"CREATE TABLE IF NOT EXISTS TrialInfo (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                FirstRunUtc TEXT NOT NULL DEFAULT '',
                DailyCounterDateUtc TEXT NOT NULL DEFAULT '',
                DailyCompletedOrderCount INTEGER NOT NULL DEFAULT 0,
                LastShownUtc TEXT NOT NULL DEFAULT ''
            );",
            @"INSERT OR IGNORE INTO TrialInfo (Id) VALUES (1);",
            @"CREATE INDEX IF NOT EXISTS IX_Order_Line_OrderId ON Order_Line (OrderId);",
            @"CREATE INDEX IF NOT EXISTS IX_Order_Line_Modifier_OrderLineId ON Order_Line_Modifier (OrderLineId);",
            @"CREATE INDEX IF NOT EXISTS IX_Payment_OrderId ON Payment (OrderId);"
        };
    }
}
