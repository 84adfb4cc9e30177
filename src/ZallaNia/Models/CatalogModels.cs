/*
 * Plain data classes for the menu catalog: categories, menu items and modifier groups, each with
 * an id, a name, a display order and an active flag. They hold no behavior of their own.
 */
namespace ZallaNia.Models;

public sealed class Category
{
    public long CategoryId { get; set; }
    public string Name { get; set; }
    public int DisplayOrder { get; set; }
    public bool IsActive { get; set; }
}

public sealed class MenuItem
{
    public long MenuItemId { get; set; }
    public long CategoryId { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// OrderService.AddItem copies BasePrice, Name and IsTaxable into each new order line.
    /// Recalculate then taxes the line only when IsTaxable is true.
    /// </summary>
    public decimal BasePrice { get; set; }
    public bool IsActive { get; set; }
    public bool IsTaxable { get; set; }
    public int DisplayOrder { get; set; }
    public string Description { get; set; }
}

public sealed class ModifierGroup
{
    public long ModifierGroupId { get; set; }
    public string Name { get; set; }
    public bool AllowMultipleSelections { get; set; }
    public bool IsRequired { get; set; }
    public int DisplayOrder { get; set; }
    public bool IsActive { get; set; }
}
