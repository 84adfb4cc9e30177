/*
 * Provides a maximized editor for the catalog, with one tab each for categories, menu items,
 * modifier groups and modifiers. Each tab pairs a read-only grid with an editor panel. Choosing a
 * grid row copies that record into the editor and keeps its id in the name box's Tag. The New
 * button sets that Tag to 0 and resets the fields. Save builds a model from the fields, sends it
 * to CatalogService, reloads every grid and list through RefreshData, and then clears the editor
 * the same way New does. Menu items also save their links to modifier groups from a checked list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZallaNia.Models;
using ZallaNia.Services;
using MenuItem = ZallaNia.Models.MenuItem;

namespace ZallaNia.UI
{
    public sealed class ManagementForm : Form
    {
        /// <summary>
        /// All reads and saves go through this service, and the form keeps no copy of the catalog
        /// beyond what the controls are bound to.
        /// </summary>
        private readonly CatalogService _catalogService;
        private readonly DataGridView _categoryGrid;
        private readonly DataGridView _menuItemGrid;
        private readonly DataGridView _modifierGroupGrid;
        private readonly DataGridView _modifierGrid;
        /// <summary>
        /// The Tag of each editor's name box carries the id of the loaded record. It is null until
        /// a row is loaded or New is pressed, then 0 after New. Saves read it with "?? 0L", so null
        /// and 0 both send id 0.
        /// </summary>
        private readonly TextBox _categoryName;
        private readonly NumericUpDown _categoryOrder;
        private readonly CheckBox _categoryActive;
        private readonly ComboBox _menuItemCategory;
        private readonly TextBox _menuItemName;
        private readonly NumericUpDown _menuItemPrice;
        private readonly NumericUpDown _menuItemOrder;
        private readonly CheckBox _menuItemActive;
        private readonly CheckBox _menuItemTaxable;
        private readonly TextBox _menuItemDescription;
        /// <summary>
        /// Each entry is a ModifierGroup object. A ticked entry means the edited menu item should
        /// be linked to that group.
        /// </summary>
        private readonly CheckedListBox _menuItemModifierGroups;
        private readonly TextBox _groupName;
        private readonly NumericUpDown _groupOrder;
        private readonly CheckBox _groupActive;
        private readonly CheckBox _groupRequired;
        private readonly CheckBox _groupMultiSelect;
        private readonly ComboBox _modifierGroup;
        private readonly TextBox _modifierName;
        private readonly NumericUpDown _modifierPrice;
        private readonly NumericUpDown _modifierOrder;
        private readonly CheckBox _modifierActive;

        public ManagementForm(CatalogService catalogService)
        {
            _catalogService = catalogService;
            Text = a.r.볤();
            StartPosition = FormStartPosition.CenterParent;
            WindowState = FormWindowState.Maximized;
            Font = UiStyle.BodyFont;
            TabControl tabs = new TabControl
            {
                Dock = DockStyle.Fill
            };
            // The editor controls are assigned before the tab builders run, because those builders
            // pass these fields into CreateEditor and would otherwise place nulls.
            _categoryGrid = CreateGrid();
            _menuItemGrid = CreateGrid();
            _modifierGroupGrid = CreateGrid();
            _modifierGrid = CreateGrid();
            _categoryName = new TextBox();
            // A NumericUpDown keeps its default minimum of 0 here, so display orders lie in 0 to
            // 10000. Setting Value outside Minimum to Maximum throws, so loaded records must fall
            // within these ranges.
            _categoryOrder = new NumericUpDown
            {
                Maximum = 10000m
            };
            _categoryActive = new CheckBox
            {
                Text = a.r.범()
            };
            _menuItemCategory = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            _menuItemName = new TextBox();
            // Base prices are limited to 0 to 1000 in steps of 0.25, shown with two decimals.
            _menuItemPrice = new NumericUpDown
            {
                DecimalPlaces = 2,
                Maximum = 1000m,
                Increment = .25m
            };
            _menuItemOrder = new NumericUpDown
            {
                Maximum = 10000m
            };
            _menuItemActive = new CheckBox
            {
                Text = a.r.범()
            };
            _menuItemTaxable = new CheckBox
            {
                Text = a.r.복()
            };
            _menuItemDescription = new TextBox
            {
                Multiline = true
            };
            _menuItemModifierGroups = new CheckedListBox
            {
                CheckOnClick = true
            };
            _groupName = new TextBox();
            _groupOrder = new NumericUpDown
            {
                Maximum = 10000m
            };
            _groupActive = new CheckBox
            {
                Text = a.r.범()
            };
            _groupRequired = new CheckBox
            {
                Text = a.r.볞()
            };
            _groupMultiSelect = new CheckBox
            {
                Text = a.r.벌()
            };
            _modifierGroup = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            _modifierName = new TextBox();
            // Modifier adjustments can be negative, from -25 to 25, so a modifier can lower the
            // price as well as raise it.
            _modifierPrice = new NumericUpDown
            {
                DecimalPlaces = 2,
                Minimum = -25m,
                Maximum = 25m,
                Increment = .25m
            };
            _modifierOrder = new NumericUpDown
            {
                Maximum = 10000m
            };
            _modifierActive = new CheckBox
            {
                Text = a.r.범()
            };
            tabs.TabPages.Add(BuildCategoryTab());
            tabs.TabPages.Add(BuildMenuItemTab());
            tabs.TabPages.Add(BuildModifierGroupTab());
            tabs.TabPages.Add(BuildModifierTab());
            Controls.Add(tabs);
            // Runs only after every tab exists, because it binds the grids and lists built above.
            RefreshData();
        }

        private TabPage BuildCategoryTab()
        {
            TabPage page = new TabPage(a.r.벷());
            // Rows with an empty title get no label, so check boxes and the button bar sit
            // directly under the field above them.
            page.Controls.Add(CreateSplit(_categoryGrid, CreateEditor((a.r.벥(), _categoryName), (a.r.볹(), _categoryOrder), (string.Empty, _categoryActive), (string.Empty, CreateButtonBar(OnSaveCategory, OnNewCategory)))));
            // Each change of the grid's current row copies that row into the editor, replacing any
            // unsaved edits.
            _categoryGrid.SelectionChanged += delegate
            {
                LoadSelectedCategory();
            };
            return page;
        }

        private TabPage BuildMenuItemTab()
        {
            TabPage page = new TabPage(a.r.벸());
            page.Controls.Add(CreateSplit(_menuItemGrid, CreateEditor((a.r.벴(), _menuItemCategory), (a.r.벥(), _menuItemName), (a.r.볪(), _menuItemPrice), (a.r.볹(), _menuItemOrder), (string.Empty, _menuItemActive), (string.Empty, _menuItemTaxable), (a.r.벢(), _menuItemDescription), (a.r.볶(), _menuItemModifierGroups), (string.Empty, CreateButtonBar(OnSaveMenuItem, OnNewMenuItem)))));
            _menuItemGrid.SelectionChanged += delegate
            {
                LoadSelectedMenuItem();
            };
            return page;
        }

        private TabPage BuildModifierGroupTab()
        {
            TabPage page = new TabPage(a.r.볶());
            page.Controls.Add(CreateSplit(_modifierGroupGrid, CreateEditor((a.r.벥(), _groupName), (a.r.볹(), _groupOrder), (string.Empty, _groupActive), (string.Empty, _groupRequired), (string.Empty, _groupMultiSelect), (string.Empty, CreateButtonBar(OnSaveModifierGroup, OnNewModifierGroup)))));
            _modifierGroupGrid.SelectionChanged += delegate
            {
                LoadSelectedModifierGroup();
            };
            return page;
        }

        private TabPage BuildModifierTab()
        {
            TabPage page = new TabPage(a.r.벚());
            page.Controls.Add(CreateSplit(_modifierGrid, CreateEditor((a.r.볰(), _modifierGroup), (a.r.벥(), _modifierName), (a.r.볒(), _modifierPrice), (a.r.볹(), _modifierOrder), (string.Empty, _modifierActive), (string.Empty, CreateButtonBar(OnSaveModifier, OnNewModifier)))));
            _modifierGrid.SelectionChanged += delegate
            {
                LoadSelectedModifier();
            };
            return page;
        }

        private void RefreshData()
        {
            // Reloads everything from the service on each call, so the grids show a fresh snapshot
            // after every save.
            List<Category> categories = _catalogService.GetAllCategories();
            List<MenuItem> menuItems = _catalogService.GetAllMenuItems();
            List<ModifierGroup> modifierGroups = _catalogService.GetModifierGroups();
            // Makes one service call per modifier group and flattens the results. A modifier
            // appears in the grid only if its group is returned by GetModifierGroups.
            List<ModifierItem> modifiers = modifierGroups.SelectMany(modifierGroup => _catalogService.GetModifierItemsByGroup(modifierGroup.ModifierGroupId)).ToList();
            _categoryGrid.DataSource = categories;
            _menuItemGrid.DataSource = menuItems;
            _modifierGroupGrid.DataSource = modifierGroups;
            _modifierGrid.DataSource = modifiers;
            // The combo gets its own copy of the list. If the grid and the combo were bound to the
            // same list, they would share one currency manager in the form's BindingContext, and
            // moving in one would move the other.
            _menuItemCategory.DataSource = categories.ToList();
            _menuItemCategory.DisplayMember = a.r.벥();
            _menuItemCategory.ValueMember = a.r.벎();
            // Rebuilt on every refresh, so any checks a user had made are dropped; the selected
            // item's links are ticked again below, since the grid loaded it before this rebuild.
            _menuItemModifierGroups.Items.Clear();
            foreach (ModifierGroup modifierGroup in modifierGroups)
            {
                _menuItemModifierGroups.Items.Add(modifierGroup, isChecked: false);
            }
            _menuItemModifierGroups.DisplayMember = a.r.벥();
            _modifierGroup.DataSource = modifierGroups.ToList();
            _modifierGroup.DisplayMember = a.r.벥();
            _modifierGroup.ValueMember = a.r.볗();
            // Re-ticks the modifier groups for the menu item that is still current in the grid.
            LoadSelectedMenuItem();
        }

        private void LoadSelectedCategory()
        {
            // This returns when there is no current row or its bound item is not a Category,
            // leaving the editor as it was.
            if (!(_categoryGrid.CurrentRow?.DataBoundItem is Category category))
            {
                return;
            }
            // The id is stored in Tag so that OnSaveCategory updates this record instead of adding
            // one.
            _categoryName.Tag = category.CategoryId;
            _categoryName.Text = category.Name;
            _categoryOrder.Value = category.DisplayOrder;
            _categoryActive.Checked = category.IsActive;
        }

        private void LoadSelectedMenuItem()
        {
            if (!(_menuItemGrid.CurrentRow?.DataBoundItem is MenuItem item))
            {
                return;
            }
            _menuItemName.Tag = item.MenuItemId;
            _menuItemCategory.SelectedValue = item.CategoryId;
            _menuItemName.Text = item.Name;
            _menuItemPrice.Value = item.BasePrice;
            _menuItemOrder.Value = item.DisplayOrder;
            _menuItemActive.Checked = item.IsActive;
            _menuItemTaxable.Checked = item.IsTaxable;
            _menuItemDescription.Text = item.Description ?? string.Empty;
            // Asks the service for the item's linked groups each time the selection changes, and
            // compares them by id. The entries in the checked list are different objects after
            // each refresh, so comparing by reference would not match.
            HashSet<long> linkedGroupIds = _catalogService.GetMenuItemDetail(item.MenuItemId).ModifierGroups
                .Select(detail => detail.Group.ModifierGroupId).ToHashSet();
            // Every entry is set, ticked or unticked, so checks left over from the previous item
            // are cleared. For example, if groups 1, 2 and 3 are listed and the item links to 3,
            // only the third entry ends up ticked.
            for (int i = 0; i < _menuItemModifierGroups.Items.Count; i++)
            {
                ModifierGroup modifierGroup = (ModifierGroup)_menuItemModifierGroups.Items[i];
                _menuItemModifierGroups.SetItemChecked(i, linkedGroupIds.Contains(modifierGroup.ModifierGroupId));
            }
        }

        private void LoadSelectedModifierGroup()
        {
            if (!(_modifierGroupGrid.CurrentRow?.DataBoundItem is ModifierGroup group))
            {
                return;
            }
            _groupName.Tag = group.ModifierGroupId;
            _groupName.Text = group.Name;
            _groupOrder.Value = group.DisplayOrder;
            _groupActive.Checked = group.IsActive;
            _groupRequired.Checked = group.IsRequired;
            _groupMultiSelect.Checked = group.AllowMultipleSelections;
        }

        private void LoadSelectedModifier()
        {
            if (!(_modifierGrid.CurrentRow?.DataBoundItem is ModifierItem item))
            {
                return;
            }
            _modifierName.Tag = item.ModifierItemId;
            // The modifier's group is chosen in the combo by id through ValueMember, not by
            // object.
            _modifierGroup.SelectedValue = item.ModifierGroupId;
            _modifierName.Text = item.Name;
            _modifierPrice.Value = item.PriceAdjustment;
            _modifierOrder.Value = item.DisplayOrder;
            _modifierActive.Checked = item.IsActive;
        }

        private void OnSaveCategory(object sender, EventArgs e)
        {
            // (int) is exact here, because the order box shows no decimal places and so holds
            // whole numbers.
            _catalogService.SaveCategory(new Category
            {
                CategoryId = Convert.ToInt64(_categoryName.Tag ?? 0L),
                Name = _categoryName.Text.Trim(),
                DisplayOrder = (int)_categoryOrder.Value,
                IsActive = _categoryActive.Checked
            });
            // Refreshes first so the new or renamed category shows up, then clears the editor so
            // that the next Save sends id 0.
            RefreshData();
            OnNewCategory(sender, e);
        }

        private void OnSaveMenuItem(object sender, EventArgs e)
        {
            MenuItem menuItem = new MenuItem
            {
                MenuItemId = Convert.ToInt64(_menuItemName.Tag ?? 0L),
                CategoryId = Convert.ToInt64(_menuItemCategory.SelectedValue),
                Name = _menuItemName.Text.Trim(),
                BasePrice = _menuItemPrice.Value,
                DisplayOrder = (int)_menuItemOrder.Value,
                IsActive = _menuItemActive.Checked,
                IsTaxable = _menuItemTaxable.Checked,
                Description = _menuItemDescription.Text.Trim()
            };
            _catalogService.SaveMenuItem(menuItem);
            // A new item's id is not read back from the save, so the newest item is taken as the
            // one with the highest id; this assumes ids only grow and nothing else was added in
            // between.
            // The grids are not refreshed before the links are saved, since a refresh clears the
            // modifier group checks that CheckedItems is read from below.
            if (menuItem.MenuItemId <= 0)
            {
                menuItem = _catalogService.GetAllMenuItems().OrderByDescending(x => x.MenuItemId).First();
            }
            // The full set of ticked groups is sent, so unticking a group removes that link.
            _catalogService.SaveMenuItemModifierLinks(menuItem.MenuItemId, _menuItemModifierGroups.CheckedItems.Cast<ModifierGroup>().Select(x => x.ModifierGroupId));
            RefreshData();
            OnNewMenuItem(sender, e);
        }

        private void OnSaveModifierGroup(object sender, EventArgs e)
        {
            _catalogService.SaveModifierGroup(new ModifierGroup
            {
                ModifierGroupId = Convert.ToInt64(_groupName.Tag ?? 0L),
                Name = _groupName.Text.Trim(),
                DisplayOrder = (int)_groupOrder.Value,
                IsActive = _groupActive.Checked,
                IsRequired = _groupRequired.Checked,
                AllowMultipleSelections = _groupMultiSelect.Checked
            });
            RefreshData();
            OnNewModifierGroup(sender, e);
        }

        private void OnSaveModifier(object sender, EventArgs e)
        {
            _catalogService.SaveModifierItem(new ModifierItem
            {
                ModifierItemId = Convert.ToInt64(_modifierName.Tag ?? 0L),
                ModifierGroupId = Convert.ToInt64(_modifierGroup.SelectedValue),
                Name = _modifierName.Text.Trim(),
                PriceAdjustment = _modifierPrice.Value,
                DisplayOrder = (int)_modifierOrder.Value,
                IsActive = _modifierActive.Checked
            });
            RefreshData();
            OnNewModifier(sender, e);
        }

        private void OnNewCategory(object sender, EventArgs e)
        {
            // Setting id 0 makes the next save of this editor create a new record.
            _categoryName.Tag = 0L;
            _categoryName.Text = string.Empty;
            _categoryOrder.Value = 0m;
            _categoryActive.Checked = true;
        }

        private void OnNewMenuItem(object sender, EventArgs e)
        {
            _menuItemName.Tag = 0L;
            _menuItemName.Text = string.Empty;
            _menuItemPrice.Value = 0m;
            _menuItemOrder.Value = 0m;
            _menuItemActive.Checked = true;
            // New menu items start active and taxable.
            _menuItemTaxable.Checked = true;
            _menuItemDescription.Text = string.Empty;
            // Unticks every group without rebuilding the list, so the entries stay tied to the
            // groups from the last refresh.
            for (int i = 0; i < _menuItemModifierGroups.Items.Count; i++)
            {
                _menuItemModifierGroups.SetItemChecked(i, value: false);
            }
        }

        private void OnNewModifierGroup(object sender, EventArgs e)
        {
            _groupName.Tag = 0L;
            _groupName.Text = string.Empty;
            _groupOrder.Value = 0m;
            _groupActive.Checked = true;
            _groupRequired.Checked = false;
            _groupMultiSelect.Checked = false;
        }

        private void OnNewModifier(object sender, EventArgs e)
        {
            _modifierName.Tag = 0L;
            _modifierName.Text = string.Empty;
            _modifierPrice.Value = 0m;
            _modifierOrder.Value = 0m;
            _modifierActive.Checked = true;
        }

        private static DataGridView CreateGrid()
        {
            // Columns are generated from the bound model's public properties. Cells are read-only,
            // so changes are made only through the editor. With user-added rows turned off, there
            // is no blank row whose DataBoundItem would be null.
            return new DataGridView
            {
                Dock = DockStyle.Fill,
                AutoGenerateColumns = true,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
        }

        private static Control CreateSplit(Control left, Control right)
        {
            // The grid goes in the left pane and the editor in the right. The splitter starts 700
            // pixels from the left edge.
            return new SplitContainer
            {
                Dock = DockStyle.Fill,
                SplitterDistance = 700,
                Panel1 = 
                {
                    Controls = { left }
                },
                Panel2 = 
                {
                    Controls = { right }
                }
            };
        }

        /// <summary>
        /// Stacks each row's optional title label above its control in a single column. The panel
        /// scrolls when the fields do not fit.
        /// </summary>
        private static Panel CreateEditor(params (string Title, Control Control)[] rows)
        {
            Panel panel = UiStyle.CreatePanel();
            panel.Dock = DockStyle.Fill;
            TableLayoutPanel tableLayoutPanel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = rows.Length * 2,
                AutoScroll = true
            };
            foreach (var row in rows)
            {
                if (!string.IsNullOrWhiteSpace(row.Title))
                {
                    tableLayoutPanel.Controls.Add(new Label
                    {
                        Text = row.Title,
                        Height = 24,
                        Dock = DockStyle.Top,
                        Font = UiStyle.HeaderFont
                    });
                }
                row.Control.Dock = DockStyle.Top;
                // A multiline text box is set to 80 pixels high. Other controls keep their own
                // height, or get 32 if their height is 0. For example, the description box becomes
                // 80 high, while a check box keeps its default height.
                row.Control.Height = (row.Control is TextBox textBox && textBox.Multiline) ? 80 : (row.Control.Height > 0 ? row.Control.Height : 32);
                tableLayoutPanel.Controls.Add(row.Control);
            }
            panel.Controls.Add(tableLayoutPanel);
            return panel;
        }

        /// <summary>
        /// Each tab's Save and New buttons are wired straight to that tab's handlers. The New
        /// handler is also what every save calls afterwards to clear the editor.
        /// </summary>
        private static FlowLayoutPanel CreateButtonBar(EventHandler onSave, EventHandler onNew)
        {
            FlowLayoutPanel flowLayoutPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Top
            };
            Button saveButton = UiStyle.CreatePrimaryButton(a.r.벾());
            saveButton.Click += onSave;
            Button newButton = UiStyle.CreateSecondaryButton(a.r.벇());
            newButton.Click += onNew;
            flowLayoutPanel.Controls.Add(saveButton);
            flowLayoutPanel.Controls.Add(newButton);
            return flowLayoutPanel;
        }
    }
}
