/*
 * Reads and writes the menu catalog (categories, menu items, modifier groups and items, and the
 * links between items and groups) and the restaurant table list in SQLite. Each public method
 * opens its own connection from the shared DbConnectionFactory and runs one command, or one
 * transaction when saving links. It disposes everything before returning, so no connection or
 * reader outlives a call and the methods can be called in any order. Reads map columns by ordinal
 * into model objects. Saves choose INSERT or UPDATE by whether the entity's id is positive, and
 * booleans are stored as integer 0/1.
 */
using System.Collections.Generic;
using ZallaNia.Models;

namespace ZallaNia.Data
{
    public sealed class CatalogRepository
    {
        /// <summary>
        /// The only state the repository holds; every call gets a fresh open connection with
        /// foreign keys enforced.
        /// </summary>
        private readonly DbConnectionFactory _connectionFactory;

        public CatalogRepository(DbConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory;
        }

        /// <summary>
        /// Returns categories sorted by DisplayOrder, with Name breaking ties. activeOnly picks the
        /// query that has the IsActive = 1 filter; otherwise inactive rows are included. An empty
        /// table yields an empty list, never null.
        /// </summary>
        public List<Category> GetCategories(bool activeOnly)
        {
            var categories = new List<Category>();

            using var connection = _connectionFactory.CreateOpenConnection();
            using var command = connection.CreateCommand();
            command.CommandText = activeOnly
                ? "SELECT CategoryId, Name, DisplayOrder, IsActive FROM Category WHERE IsActive = 1 ORDER BY DisplayOrder, Name"
                : "SELECT CategoryId, Name, DisplayOrder, IsActive FROM Category ORDER BY DisplayOrder, Name";
            using var reader = command.ExecuteReader();

            while (reader.Read())
            {
                // Ordinals follow the SELECT list above. IsActive is true only when the stored
                // value is exactly 1, so any other integer reads as inactive.
                categories.Add(new Category
                {
                    CategoryId = reader.GetInt64(0),
                    Name = reader.GetString(1),
                    DisplayOrder = reader.GetInt32(2),
                    IsActive = reader.GetInt32(3) == 1
                });
            }

            return categories;
        }

        /// <summary>
        /// The interpolation only appends a fixed filter fragment; the category id itself is bound
        /// as a parameter. An unknown category id gives an empty list.
        /// </summary>
        public List<MenuItem> GetMenuItemsByCategory(long categoryId, bool activeOnly)
        {
            var items = new List<MenuItem>();

            using var connection = _connectionFactory.CreateOpenConnection();
            using var command = connection.CreateCommand();
            command.CommandText = $@"
SELECT MenuItemId, CategoryId, Name, BasePrice, IsActive, IsTaxable, DisplayOrder, COALESCE(Description, '')
FROM MenuItem
WHERE CategoryId = $categoryId{(activeOnly ? " AND IsActive = 1" : string.Empty)}
ORDER BY DisplayOrder, Name";
            command.Parameters.AddWithValue("$categoryId", categoryId);
            using var reader = command.ExecuteReader();

            while (reader.Read())
            {
                // MapMenuItem reads by ordinal, so this SELECT list must keep the same eight
                // columns in the same order as the other two menu item queries.
                items.Add(MapMenuItem(reader));
            }

            return items;
        }

        /// <summary>
        /// Returns every menu item, active or not, grouped by CategoryId and ordered within each
        /// category the same way as GetMenuItemsByCategory.
        /// </summary>
        public List<MenuItem> GetAllMenuItems()
        {
            var items = new List<MenuItem>();

            using var connection = _connectionFactory.CreateOpenConnection();
            using var command = connection.CreateCommand();
            // COALESCE turns a NULL Description into an empty string, so GetString(7) in
            // MapMenuItem never meets a null value.
            command.CommandText = "SELECT MenuItemId, CategoryId, Name, BasePrice, IsActive, IsTaxable, DisplayOrder, COALESCE(Description, '') FROM MenuItem ORDER BY CategoryId, DisplayOrder, Name";
            using var reader = command.ExecuteReader();

            while (reader.Read())
            {
                items.Add(MapMenuItem(reader));
            }

            return items;
        }

        /// <summary>
        /// Returns the item with the given id, or null when no row matches.
        /// </summary>
        public MenuItem? GetMenuItem(long menuItemId)
        {
            using var connection = _connectionFactory.CreateOpenConnection();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT MenuItemId, CategoryId, Name, BasePrice, IsActive, IsTaxable, DisplayOrder, COALESCE(Description, '') FROM MenuItem WHERE MenuItemId = $menuItemId";
            command.Parameters.AddWithValue("$menuItemId", menuItemId);
            using var reader = command.ExecuteReader();

            // Only the first row is read; MenuItemId is the primary key, so at most one row can
            // match.
            return reader.Read() ? MapMenuItem(reader) : null;
        }

        /// <summary>
        /// Returns all modifier groups with no activity filter, in display order.
        /// </summary>
        public List<ModifierGroup> GetModifierGroups()
        {
            var groups = new List<ModifierGroup>();

            using var connection = _connectionFactory.CreateOpenConnection();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT ModifierGroupId, Name, AllowMultipleSelections, IsRequired, DisplayOrder, IsActive FROM ModifierGroup ORDER BY DisplayOrder, Name";
            using var reader = command.ExecuteReader();

            while (reader.Read())
            {
                groups.Add(new ModifierGroup
                {
                    ModifierGroupId = reader.GetInt64(0),
                    Name = reader.GetString(1),
                    AllowMultipleSelections = reader.GetInt32(2) == 1,
                    IsRequired = reader.GetInt32(3) == 1,
                    DisplayOrder = reader.GetInt32(4),
                    IsActive = reader.GetInt32(5) == 1
                });
            }

            return groups;
        }

        /// <summary>
        /// Returns the items of one group, inactive ones included, in display order; an unknown
        /// group id gives an empty list.
        /// </summary>
        public List<ModifierItem> GetModifierItemsByGroup(long modifierGroupId)
        {
            var items = new List<ModifierItem>();

            using var connection = _connectionFactory.CreateOpenConnection();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT ModifierItemId, ModifierGroupId, Name, PriceAdjustment, DisplayOrder, IsActive FROM ModifierItem WHERE ModifierGroupId = $modifierGroupId ORDER BY DisplayOrder, Name";
            command.Parameters.AddWithValue("$modifierGroupId", modifierGroupId);
            using var reader = command.ExecuteReader();

            while (reader.Read())
            {
                // PriceAdjustment is a REAL column in the schema; GetDecimal converts it to
                // decimal for the model.
                items.Add(new ModifierItem
                {
                    ModifierItemId = reader.GetInt64(0),
                    ModifierGroupId = reader.GetInt64(1),
                    Name = reader.GetString(2),
                    PriceAdjustment = reader.GetDecimal(3),
                    DisplayOrder = reader.GetInt32(4),
                    IsActive = reader.GetInt32(5) == 1
                });
            }

            return items;
        }

        /// <summary>
        /// Lists the modifier groups attached to one menu item, ordered only by the link's
        /// DisplayOrder, which SaveMenuItemModifierLinks assigns in steps of 10.
        /// </summary>
        public List<MenuItemModifierGroupLink> GetMenuItemModifierLinks(long menuItemId)
        {
            var links = new List<MenuItemModifierGroupLink>();

            using var connection = _connectionFactory.CreateOpenConnection();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT MenuItemId, ModifierGroupId, DisplayOrder FROM MenuItemModifierGroup WHERE MenuItemId = $menuItemId ORDER BY DisplayOrder";
            command.Parameters.AddWithValue("$menuItemId", menuItemId);
            using var reader = command.ExecuteReader();

            while (reader.Read())
            {
                links.Add(new MenuItemModifierGroupLink
                {
                    MenuItemId = reader.GetInt64(0),
                    ModifierGroupId = reader.GetInt64(1),
                    DisplayOrder = reader.GetInt32(2)
                });
            }

            return links;
        }

        /// <summary>
        /// Returns all tables, inactive ones included, in display order.
        /// </summary>
        public List<RestaurantTable> GetTables()
        {
            var tables = new List<RestaurantTable>();

            using var connection = _connectionFactory.CreateOpenConnection();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT RestaurantTableId, Name, Capacity, DisplayOrder, IsActive FROM RestaurantTable ORDER BY DisplayOrder, Name";
            using var reader = command.ExecuteReader();

            while (reader.Read())
            {
                tables.Add(new RestaurantTable
                {
                    RestaurantTableId = reader.GetInt64(0),
                    Name = reader.GetString(1),
                    Capacity = reader.GetInt32(2),
                    DisplayOrder = reader.GetInt32(3),
                    IsActive = reader.GetInt32(4) == 1
                });
            }

            return tables;
        }

        /// <summary>
        /// Inserts when CategoryId is zero or negative and otherwise updates the row with that id.
        /// The id produced by an insert is not written back into the object. An update whose id
        /// matches no row changes nothing and raises no error. Name is UNIQUE in the schema, so
        /// saving a name that another category already has makes the command throw.
        /// </summary>
        public void SaveCategory(Category category)
        {
            using var connection = _connectionFactory.CreateOpenConnection();
            using var command = connection.CreateCommand();

            if (category.CategoryId <= 0)
            {
                command.CommandText = "INSERT INTO Category (Name, DisplayOrder, IsActive) VALUES ($name, $displayOrder, $isActive)";
            }
            else
            {
                command.CommandText = "UPDATE Category SET Name = $name, DisplayOrder = $displayOrder, IsActive = $isActive WHERE CategoryId = $categoryId";
                // Bound only on the update branch because the INSERT text has no such placeholder.
                // Parameters are matched by name, so the order of the AddWithValue calls does not
                // matter.
                command.Parameters.AddWithValue("$categoryId", category.CategoryId);
            }

            command.Parameters.AddWithValue("$name", category.Name);
            command.Parameters.AddWithValue("$displayOrder", category.DisplayOrder);
            // Booleans are written as 1/0 to match the integer columns that the reads compare with
            // == 1.
            command.Parameters.AddWithValue("$isActive", category.IsActive ? 1 : 0);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Uses the same insert-or-update rule as SaveCategory, keyed on MenuItemId. Foreign keys
        /// are enforced, so a CategoryId with no Category row makes the command fail.
        /// </summary>
        public void SaveMenuItem(MenuItem menuItem)
        {
            using var connection = _connectionFactory.CreateOpenConnection();
            using var command = connection.CreateCommand();

            if (menuItem.MenuItemId <= 0)
            {
                command.CommandText = "INSERT INTO MenuItem (CategoryId, Name, BasePrice, IsActive, IsTaxable, DisplayOrder, Description) VALUES ($categoryId, $name, $basePrice, $isActive, $isTaxable, $displayOrder, $description)";
            }
            else
            {
                command.CommandText = "UPDATE MenuItem SET CategoryId = $categoryId, Name = $name, BasePrice = $basePrice, IsActive = $isActive, IsTaxable = $isTaxable, DisplayOrder = $displayOrder, Description = $description WHERE MenuItemId = $menuItemId";
                command.Parameters.AddWithValue("$menuItemId", menuItem.MenuItemId);
            }

            command.Parameters.AddWithValue("$categoryId", menuItem.CategoryId);
            command.Parameters.AddWithValue("$name", menuItem.Name);
            command.Parameters.AddWithValue("$basePrice", menuItem.BasePrice);
            command.Parameters.AddWithValue("$isActive", menuItem.IsActive ? 1 : 0);
            command.Parameters.AddWithValue("$isTaxable", menuItem.IsTaxable ? 1 : 0);
            command.Parameters.AddWithValue("$displayOrder", menuItem.DisplayOrder);
            // A null Description is stored as an empty string.
            command.Parameters.AddWithValue("$description", menuItem.Description ?? string.Empty);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Uses the same insert-or-update rule, keyed on ModifierGroupId.
        /// </summary>
        public void SaveModifierGroup(ModifierGroup group)
        {
            using var connection = _connectionFactory.CreateOpenConnection();
            using var command = connection.CreateCommand();

            if (group.ModifierGroupId <= 0)
            {
                command.CommandText = "INSERT INTO ModifierGroup (Name, AllowMultipleSelections, IsRequired, DisplayOrder, IsActive) VALUES ($name, $allowMultiple, $isRequired, $displayOrder, $isActive)";
            }
            else
            {
                command.CommandText = "UPDATE ModifierGroup SET Name = $name, AllowMultipleSelections = $allowMultiple, IsRequired = $isRequired, DisplayOrder = $displayOrder, IsActive = $isActive WHERE ModifierGroupId = $modifierGroupId";
                command.Parameters.AddWithValue("$modifierGroupId", group.ModifierGroupId);
            }

            command.Parameters.AddWithValue("$name", group.Name);
            command.Parameters.AddWithValue("$allowMultiple", group.AllowMultipleSelections ? 1 : 0);
            command.Parameters.AddWithValue("$isRequired", group.IsRequired ? 1 : 0);
            command.Parameters.AddWithValue("$displayOrder", group.DisplayOrder);
            command.Parameters.AddWithValue("$isActive", group.IsActive ? 1 : 0);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Uses the same insert-or-update rule, keyed on ModifierItemId; ModifierGroupId must name
        /// an existing group because of the foreign key.
        /// </summary>
        public void SaveModifierItem(ModifierItem item)
        {
            using var connection = _connectionFactory.CreateOpenConnection();
            using var command = connection.CreateCommand();

            if (item.ModifierItemId <= 0)
            {
                command.CommandText = "INSERT INTO ModifierItem (ModifierGroupId, Name, PriceAdjustment, DisplayOrder, IsActive) VALUES ($modifierGroupId, $name, $priceAdjustment, $displayOrder, $isActive)";
            }
            else
            {
                command.CommandText = "UPDATE ModifierItem SET ModifierGroupId = $modifierGroupId, Name = $name, PriceAdjustment = $priceAdjustment, DisplayOrder = $displayOrder, IsActive = $isActive WHERE ModifierItemId = $modifierItemId";
                command.Parameters.AddWithValue("$modifierItemId", item.ModifierItemId);
            }

            command.Parameters.AddWithValue("$modifierGroupId", item.ModifierGroupId);
            command.Parameters.AddWithValue("$name", item.Name);
            command.Parameters.AddWithValue("$priceAdjustment", item.PriceAdjustment);
            command.Parameters.AddWithValue("$displayOrder", item.DisplayOrder);
            command.Parameters.AddWithValue("$isActive", item.IsActive ? 1 : 0);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Replaces the full set of links for one menu item. It deletes the existing rows and
        /// inserts one row per id, all in one transaction, so the stored result is either the old
        /// set or the new one. An empty sequence leaves the item with no links.
        /// </summary>
        public void SaveMenuItemModifierLinks(long menuItemId, IEnumerable<long> modifierGroupIds)
        {
            using var connection = _connectionFactory.CreateOpenConnection();
            using var transaction = connection.BeginTransaction();

            using (var delete = connection.CreateCommand())
            {
                // Each command is attached to the transaction so its change becomes part of the
                // single commit.
                delete.Transaction = transaction;
                delete.CommandText = "DELETE FROM MenuItemModifierGroup WHERE MenuItemId = $menuItemId";
                delete.Parameters.AddWithValue("$menuItemId", menuItemId);
                delete.ExecuteNonQuery();
            }

            // Display order comes from position in the input: ids 3 then 1 are stored with 10 and
            // 20.
            var displayOrder = 10;
            foreach (var modifierGroupId in modifierGroupIds)
            {
                using var insert = connection.CreateCommand();
                insert.Transaction = transaction;
                insert.CommandText = "INSERT INTO MenuItemModifierGroup (MenuItemId, ModifierGroupId, DisplayOrder) VALUES ($menuItemId, $modifierGroupId, $displayOrder)";
                insert.Parameters.AddWithValue("$menuItemId", menuItemId);
                insert.Parameters.AddWithValue("$modifierGroupId", modifierGroupId);
                insert.Parameters.AddWithValue("$displayOrder", displayOrder);
                // A repeated group id breaks the (MenuItemId, ModifierGroupId) primary key and
                // throws. The transaction is then disposed without Commit, so the delete is rolled
                // back and the old links stay.
                insert.ExecuteNonQuery();
                displayOrder += 10;
            }

            // Nothing from this method is persisted until this commit.
            transaction.Commit();
        }

        /// <summary>
        /// Shared row mapper for the three menu item queries. It assumes the reader is positioned
        /// on a row whose columns are, in order, MenuItemId, CategoryId, Name, BasePrice, IsActive,
        /// IsTaxable, DisplayOrder and Description.
        /// </summary>
        private static MenuItem MapMenuItem(System.Data.SQLite.SQLiteDataReader reader)
        {
            return new MenuItem
            {
                MenuItemId = reader.GetInt64(0),
                CategoryId = reader.GetInt64(1),
                Name = reader.GetString(2),
                BasePrice = reader.GetDecimal(3),
                IsActive = reader.GetInt32(4) == 1,
                IsTaxable = reader.GetInt32(5) == 1,
                DisplayOrder = reader.GetInt32(6),
                Description = reader.GetString(7)
            };
        }
    }
}
