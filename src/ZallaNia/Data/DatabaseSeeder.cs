/*
 * Fills an empty database with a starter catalog, eight tables, default settings and two user
 * accounts; DatabaseInitializer runs it after the schema exists. The whole seed is skipped once
 * any Category row exists. The steps run in a fixed order because later inserts use literal ids,
 * such as categories 1 to 4, menu items 1 to 7 and modifier groups 1 to 3. Those ids exist only if
 * the earlier inserts received 1, 2, 3 and so on from AUTOINCREMENT on fresh tables. Every write
 * goes through the Execute helper, with bound parameters wherever values vary.
 */
using System.Collections.Generic;
using System.Data.SQLite;

namespace ZallaNia.Data
{
    public static class DatabaseSeeder
    {
        /// <summary>
        /// Only Category is counted; the other tables are not checked before inserting.
        /// </summary>
        public static void Seed(SQLiteConnection connection)
        {
            if (GetScalarCount(connection, "Category") > 0)
            {
                return;
            }

            // Categories must come before menu items, and both must come before the links made in
            // SeedModifiers, because the connection enforces foreign keys.
            SeedCategories(connection);
            SeedMenuItems(connection);
            SeedModifiers(connection);
            SeedTables(connection);
            SeedSettings(connection);
            SeedDefaultUser(connection);
        }

        private static void SeedCategories(SQLiteConnection connection)
        {
            // Each row holds a name and a display order; the five categories receive ids 1 to 5 in
            // this order, and IsActive takes its column default of 1.
            foreach (var category in new object[][]
            {
                new object[] { "Appetizers", 10 },
                new object[] { "Entrees", 20 },
                new object[] { "Drinks", 30 },
                new object[] { "Desserts", 40 },
                new object[] { "Sides", 50 }
            })
            {
                Execute(connection, "INSERT INTO Category (Name, DisplayOrder) VALUES ($name, $displayOrder)",
                    ("$name", category[0]), ("$displayOrder", category[1]));
            }
        }

        private static void SeedMenuItems(SQLiteConnection connection)
        {
            // Each row holds a category id, name, price, display order and description. The first
            // value refers to the category ids assigned in SeedCategories, and IsActive and
            // IsTaxable take their defaults of 1. Category 5 gets no items.
            foreach (var item in new object[][]
            {
                new object[] { 1, "Nachos", 9.99m, 10, "Cheese sauce, jalapenos, salsa." },
                new object[] { 1, "Spring Rolls", 8.49m, 20, "Fried veggie rolls with sweet chili sauce." },
                new object[] { 2, "Chicken Burger", 11.99m, 10, "Grilled chicken, lettuce, hand-cut fries style topping." },
                new object[] { 2, "Veggie Burger", 13.49m, 20, "Plant patty with roasted vegetables." },
                new object[] { 3, "Iced Tea", 10.99m, 10, "Cold brewed tea with lemon." },
                new object[] { 3, "Lemonade", 1.99m, 10, "Fresh lemonade." },
                new object[] { 3, "Cola", 3.49m, 20, "Chilled soft drink." },
                new object[] { 4, "Churros", 4.25m, 10, "Warm cinnamon sugar churros." }
            })
            {
                Execute(connection, "INSERT INTO MenuItem (CategoryId, Name, BasePrice, DisplayOrder, Description) VALUES ($categoryId, $name, $basePrice, $displayOrder, $description)",
                    ("$categoryId", item[0]), ("$name", item[1]), ("$basePrice", item[2]), ("$displayOrder", item[3]), ("$description", item[4]));
            }
        }

        private static void SeedModifiers(SQLiteConnection connection)
        {
            // The three groups become ids 1 to 3; only the third has AllowMultipleSelections set
            // to 0, and none is required.
            Execute(connection, "INSERT INTO ModifierGroup (Name, AllowMultipleSelections, IsRequired, DisplayOrder) VALUES ('Add-ons', 1, 0, 10)");
            Execute(connection, "INSERT INTO ModifierGroup (Name, AllowMultipleSelections, IsRequired, DisplayOrder) VALUES ('Toppings', 1, 0, 20)");
            Execute(connection, "INSERT INTO ModifierGroup (Name, AllowMultipleSelections, IsRequired, DisplayOrder) VALUES ('Cooking', 0, 0, 30)");
            // Each modifier item names its group by the literal ids assigned just above.
            Execute(connection, "INSERT INTO ModifierItem (ModifierGroupId, Name, PriceAdjustment, DisplayOrder) VALUES (1, 'Extra Cheese', 1.50, 10)");
            Execute(connection, "INSERT INTO ModifierItem (ModifierGroupId, Name, PriceAdjustment, DisplayOrder) VALUES (1, 'Pickles', 0.25, 20)");
            Execute(connection, "INSERT INTO ModifierItem (ModifierGroupId, Name, PriceAdjustment, DisplayOrder) VALUES (1, 'Onions', 0.25, 30)");
            Execute(connection, "INSERT INTO ModifierItem (ModifierGroupId, Name, PriceAdjustment, DisplayOrder) VALUES (2, 'Wraps', 0.75, 10)");
            Execute(connection, "INSERT INTO ModifierItem (ModifierGroupId, Name, PriceAdjustment, DisplayOrder) VALUES (2, 'Choco Dip', 1.25, 20)");
            Execute(connection, "INSERT INTO ModifierItem (ModifierGroupId, Name, PriceAdjustment, DisplayOrder) VALUES (3, 'Well Done', 0, 10)");
            Execute(connection, "INSERT INTO ModifierItem (ModifierGroupId, Name, PriceAdjustment, DisplayOrder) VALUES (3, 'Medium Rare', 0, 20)");
            Execute(connection, "INSERT INTO ModifierItem (ModifierGroupId, Name, PriceAdjustment, DisplayOrder) VALUES (3, 'Medium', 0, 30)");

            // Each row holds a menu item id, a modifier group id and a display order; items 5 and
            // 8 get no modifier groups.
            foreach (var link in new object[][]
            {
                new object[] { 1, 3, 10 },
                new object[] { 2, 3, 10 },
                new object[] { 3, 1, 10 },
                new object[] { 4, 1, 10 },
                new object[] { 6, 2, 10 },
                new object[] { 7, 2, 10 }
            })
            {
                Execute(connection, "INSERT INTO MenuItemModifierGroup (MenuItemId, ModifierGroupId, DisplayOrder) VALUES ($menuItemId, $modifierGroupId, $displayOrder)",
                    ("$menuItemId", link[0]), ("$modifierGroupId", link[1]), ("$displayOrder", link[2]));
            }
        }

        private static void SeedTables(SQLiteConnection connection)
        {
            // Tables 1 to 4 seat 2 and tables 5 to 8 seat 4; display order is i times 10, giving
            // 10 through 80.
            for (var i = 1; i <= 8; i++)
            {
                Execute(connection, "INSERT INTO RestaurantTable (Name, Capacity, DisplayOrder) VALUES ($name, $capacity, $displayOrder)",
                    ("$name", $"Table {i}"), ("$capacity", i <= 4 ? 2 : 4), ("$displayOrder", i * 10));
            }
        }

        private static void SeedSettings(SQLiteConnection connection)
        {
            // All values are strings, so the tax rate is stored as text; the trial keys start
            // blank or with a daily limit of 20.
            var settings = new Dictionary<string, string>
            {
                { "StoreName", "PelviTor Restaurant" },
                { "StoreAddress", string.Empty },
                { "StorePhone", string.Empty },
                { "TaxRate", "0.06" },
                { "ReceiptFooter", "Thank you for dining with us!" },
                { "TrialFirstRunUtc", "" },
                { "TrialDailyLimit", "20" }
            };

            foreach (var setting in settings)
            {
                // Rows go to AppSetting, not to the similarly named AppSettings table.
                Execute(connection,
                    "INSERT INTO AppSetting (SettingKey, SettingValue) VALUES ($key, $value)",
                    ("$key", setting.Key),
                    ("$value", setting.Value));
            }
        }

        private static void SeedDefaultUser(SQLiteConnection connection)
        {
            // Creates one Manager and one Cashier account with fixed PIN codes written into the
            // SQL; both timestamps come from SQLite's clock in local time.
            Execute(connection,
                "INSERT INTO AppUser (UserName, DisplayName, PinCode, Role, IsActive, CreatedAt, UpdatedAt) VALUES ('admin', 'Admin', '1234', 'Manager', 1, datetime('now', 'localtime'), datetime('now', 'localtime'))");
            Execute(connection,
                "INSERT INTO AppUser (UserName, DisplayName, PinCode, Role, IsActive, CreatedAt, UpdatedAt) VALUES ('cashier', 'Cashier', '0000', 'Cashier', 1, datetime('now', 'localtime'), datetime('now', 'localtime'))");
        }

        /// <summary>
        /// Identifiers cannot be bound as parameters, so the table name is placed in the SQL text;
        /// the only caller passes a constant. COUNT(*) comes back as a 64-bit integer and is
        /// narrowed with Convert.ToInt32.
        /// </summary>
        private static int GetScalarCount(SQLiteConnection connection, string tableName)
        {
            using var command = connection.CreateCommand();
            command.CommandText = $"SELECT COUNT(*) FROM {tableName}";
            return System.Convert.ToInt32(command.ExecuteScalar());
        }

        /// <summary>
        /// The params array lets fully literal SQL pass no parameters; each tuple becomes one named
        /// parameter through AddWithValue.
        /// </summary>
        private static void Execute(SQLiteConnection connection, string sql, params (string Name, object Value)[] parameters)
        {
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var (name, value) in parameters)
            {
                command.Parameters.AddWithValue(name, value);
            }

            command.ExecuteNonQuery();
        }
    }
}
