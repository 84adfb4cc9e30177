/*
 * Gives the forms one service for reading and saving the catalog: categories, menu items, modifier
 * groups, modifier items and the links from items to groups. Every method but one hands its call
 * straight to the catalog repository it was built with. GetMenuItemDetail instead combines several
 * repository reads into one view of an item, its linked groups and each group's modifiers. The
 * Active reads pass true to the repository, while GetAllCategories passes false and so also
 * returns inactive categories.
 */
using ZallaNia.Data;
using ZallaNia.Models;
using System.Collections.Generic;
using System.Linq;

namespace ZallaNia.Services;

public sealed class CatalogService
{
    private readonly CatalogRepository _catalogRepository;

    public CatalogService(CatalogRepository catalogRepository)
    {
        _catalogRepository = catalogRepository;
    }

    /// <summary>
    /// The true flag drops inactive categories; the catalog test checks that a category saved as
    /// inactive is missing here but still returned by GetAllCategories.
    /// </summary>
    public List<Category> GetActiveCategories()
    {
        return _catalogRepository.GetCategories(true);
    }

    public List<MenuItem> GetActiveMenuItems(long categoryId)
    {
        return _catalogRepository.GetMenuItemsByCategory(categoryId, true);
    }

    /// <summary>
    /// The item with its linked modifier groups in link order, each with its modifiers; null when
    /// no item has that id.
    /// </summary>
    public MenuItemDetail? GetMenuItemDetail(long menuItemId)
    {
        var menuItem = _catalogRepository.GetMenuItem(menuItemId);
        if (menuItem is null)
        {
            return null;
        }

        // All groups are read once and keyed by id, so each link finds its group without another
        // query; a link whose group id is not among them makes the dictionary lookup throw
        // KeyNotFoundException.
        var groups = _catalogRepository.GetModifierGroups().ToDictionary(x => x.ModifierGroupId);
        // Groups follow the order in which the repository returns the links, and the modifiers are
        // read with one query per linked group; in the catalog test, links saved as Size and then
        // group 1 come back as Size and then Add-ons.
        return new MenuItemDetail
        {
            MenuItem = menuItem,
            ModifierGroups = _catalogRepository.GetMenuItemModifierLinks(menuItemId)
                .Select(link => new ModifierGroupDetail
                {
                    Group = groups[link.ModifierGroupId],
                    Items = _catalogRepository.GetModifierItemsByGroup(link.ModifierGroupId)
                })
                .ToList()
        };
    }

    public List<Category> GetAllCategories()
    {
        return _catalogRepository.GetCategories(false);
    }

    public List<MenuItem> GetAllMenuItems()
    {
        return _catalogRepository.GetAllMenuItems();
    }

    public List<ModifierGroup> GetModifierGroups()
    {
        return _catalogRepository.GetModifierGroups();
    }

    public List<ModifierItem> GetModifierItemsByGroup(long modifierGroupId)
    {
        return _catalogRepository.GetModifierItemsByGroup(modifierGroupId);
    }

    public void SaveCategory(Category category)
    {
        _catalogRepository.SaveCategory(category);
    }

    public void SaveMenuItem(MenuItem menuItem)
    {
        _catalogRepository.SaveMenuItem(menuItem);
    }

    public void SaveModifierGroup(ModifierGroup group)
    {
        _catalogRepository.SaveModifierGroup(group);
    }

    public void SaveModifierItem(ModifierItem item)
    {
        _catalogRepository.SaveModifierItem(item);
    }

    public void SaveMenuItemModifierLinks(long menuItemId, IEnumerable<long> modifierGroupIds)
    {
        _catalogRepository.SaveMenuItemModifierLinks(menuItemId, modifierGroupIds);
    }
}
