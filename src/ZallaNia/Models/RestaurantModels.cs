/*
 * Flat records for modifier choices, the menu-item-to-modifier-group link and dining tables, each
 * with an ordering field.
 */
namespace ZallaNia.Models
{
 /// <summary>
 /// Display gives a signed price, e.g. 1.5 shows "Cheese (+$1.50)", -0.5 shows "(-$0.50)", zero
 /// shows "($0.00)".
 /// </summary>
 public sealed class ModifierItem { public long ModifierItemId { get; set; } public long ModifierGroupId { get; set; } public string Name { get; set; } public decimal PriceAdjustment { get; set; } public int DisplayOrder { get; set; } public bool IsActive { get; set; } public string Display => $"{Name} ({PriceAdjustment:+$0.00;-$0.00;$0.00})"; }
 public sealed class MenuItemModifierGroupLink { public long MenuItemId { get; set; } public long ModifierGroupId { get; set; } public int DisplayOrder { get; set; } }
 public sealed class RestaurantTable { public long RestaurantTableId { get; set; } public string Name { get; set; } public int Capacity { get; set; } public int DisplayOrder { get; set; } public bool IsActive { get; set; } }
}
