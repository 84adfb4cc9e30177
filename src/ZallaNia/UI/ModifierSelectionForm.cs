/*
 * Builds a dialog where the user picks modifiers for one menu item and writes a kitchen note. The
 * constructor creates one CheckedListBox per modifier group and stores it under the group id in
 * _groupControls. For groups that allow only one choice, it also wires a handler that unchecks the
 * other rows. OnAddClicked walks the same groups again and stops with a warning at the first
 * required group that has nothing checked. Otherwise it copies every checked item into
 * SelectedModifiers and closes with OK, and the caller then reads SelectedModifiers and LineNote.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZallaNia.Models;

namespace ZallaNia.UI;

public sealed class ModifierSelectionForm : Form
{
    private readonly MenuItemDetail _menuItemDetail;
    /// <summary>
    /// Keyed by ModifierGroupId, so OnAddClicked can find the list box for each group by looking up
    /// the id of each entry in _menuItemDetail.ModifierGroups.
    /// </summary>
    private readonly Dictionary<long, CheckedListBox> _groupControls;
    private readonly TextBox _noteTextBox;

    public ModifierSelectionForm(MenuItemDetail menuItemDetail)
    {
        _menuItemDetail = menuItemDetail;
        _groupControls = new Dictionary<long, CheckedListBox>();
        // Starts as an empty list, so a cancelled dialog exposes no modifiers rather than null.
        SelectedModifiers = new List<ModifierSelection>();

        Text = $"Customize - {menuItemDetail.MenuItem.Name}";
        StartPosition = FormStartPosition.CenterParent;
        Size = new Size(520, 560);
        MinimumSize = new Size(520, 560);
        Font = UiStyle.BodyFont;

        var layout = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            RowCount = 3,
            ColumnCount = 1,
            Padding = new Padding(12),
        };
        // The modifier groups take all the height left after the fixed 72 px note row and the 56
        // px button row.
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 72));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 56));

        var modifierPanel = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            AutoScroll = true,
            FlowDirection = FlowDirection.TopDown,
            WrapContents = false,
        };

        foreach (var group in menuItemDetail.ModifierGroups)
        {
            var groupPanel = UiStyle.CreatePanel();
            // A fixed size, so each group gets its own scrollable block in the top-down flow
            // panel.
            groupPanel.Width = 450;
            groupPanel.Height = 150;

            var titleLabel = new Label
            {
                Text = group.Group.Name + (group.Group.IsRequired ? " (Required)" : string.Empty),
                Dock = DockStyle.Top,
                Height = 26,
                Font = UiStyle.HeaderFont,
            };

            var checkedListBox = new CheckedListBox
            {
                Dock = DockStyle.Fill,
                CheckOnClick = true,
                Font = UiStyle.BodyFont,
            };

            // Ties on DisplayOrder fall back to the id, so the order is stable: items with
            // DisplayOrder 1 and ids 7 and 3 show 3 first.
            foreach (var modifier in group.Items.OrderBy(x => x.DisplayOrder).ThenBy(x => x.ModifierItemId))
            {
                // Adds the ModifierItem objects themselves, not their text, so OnAddClicked can
                // cast CheckedItems back to ModifierItem.
                checkedListBox.Items.Add(modifier, false);
            }

            if (!group.Group.AllowMultipleSelections)
            {
                // ItemCheck is raised before the clicked row changes state, so clearing the other
                // rows here leaves only the new one checked.
                checkedListBox.ItemCheck += (_, args) =>
                {
                    // Unchecking is let through, so a single-choice group can still be left empty.
                    // The SetItemChecked(false) calls below raise ItemCheck with Unchecked and
                    // return here, which prevents recursion.
                    if (args.NewValue != CheckState.Checked)
                    {
                        return;
                    }

                    for (var index = 0; index < checkedListBox.Items.Count; index++)
                    {
                        if (index != args.Index)
                        {
                            checkedListBox.SetItemChecked(index, false);
                        }
                    }
                };
            }

            // Each row shows the item's Display property instead of the object's ToString.
            checkedListBox.DisplayMember = nameof(ModifierItem.Display);
            // The Fill list is added before the Top label, so the label docks first and the list
            // fills the space beneath it.
            groupPanel.Controls.Add(checkedListBox);
            groupPanel.Controls.Add(titleLabel);
            modifierPanel.Controls.Add(groupPanel);

            _groupControls[group.Group.ModifierGroupId] = checkedListBox;
        }

        var notesPanel = UiStyle.CreatePanel();
        notesPanel.Dock = DockStyle.Fill;
        notesPanel.Controls.Add(new Label
        {
            Text = "Kitchen Note",
            Dock = DockStyle.Top,
            Height = 24,
            Font = UiStyle.HeaderFont,
        });
        _noteTextBox = new TextBox
        {
            Dock = DockStyle.Fill,
            Multiline = true,
        };
        notesPanel.Controls.Add(_noteTextBox);
        // Brought to the front so it docks after the top label and fills the space below it.
        _noteTextBox.BringToFront();

        var actionsPanel = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            FlowDirection = FlowDirection.RightToLeft,
        };
        var addButton = UiStyle.CreatePrimaryButton("Add To Cart");
        addButton.Click += OnAddClicked;
        var cancelButton = UiStyle.CreateSecondaryButton("Cancel");
        cancelButton.Click += (_, _) =>
        {
            DialogResult = DialogResult.Cancel;
            Close();
        };
        actionsPanel.Controls.Add(addButton);
        actionsPanel.Controls.Add(cancelButton);

        layout.Controls.Add(modifierPanel, 0, 0);
        layout.Controls.Add(notesPanel, 0, 1);
        layout.Controls.Add(actionsPanel, 0, 2);
        Controls.Add(layout);
    }

    public List<ModifierSelection> SelectedModifiers { get; private set; }

    /// <summary>
    /// Read from the text box when accessed and trimmed, so a note of only spaces comes back as an
    /// empty string.
    /// </summary>
    public string LineNote => _noteTextBox.Text.Trim();

    /// <summary>
    /// Validates and collects the selections in one pass, in the order of ModifierGroups.
    /// </summary>
    private void OnAddClicked(object? sender, EventArgs e)
    {
        var selectedModifiers = new List<ModifierSelection>();

        foreach (var group in _menuItemDetail.ModifierGroups)
        {
            var checkedListBox = _groupControls[group.Group.ModifierGroupId];
            // A single-choice group can still be empty because its handler lets rows be unchecked,
            // so this is where a required group is enforced.
            if (group.Group.IsRequired && checkedListBox.CheckedItems.Count == 0)
            {
                MessageBox.Show(
                    this,
                    $"Please select an option for {group.Group.Name}.",
                    "Required Modifier",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                // Returning leaves the dialog open and drops what was gathered so far, because
                // SelectedModifiers is only replaced after every group passes.
                return;
            }

            foreach (ModifierItem modifier in checkedListBox.CheckedItems)
            {
                selectedModifiers.Add(new ModifierSelection
                {
                    ModifierItemId = modifier.ModifierItemId,
                    ModifierName = modifier.Name,
                    PriceAdjustment = modifier.PriceAdjustment,
                });
            }
        }

        // Assigned only after all required groups are satisfied, so the caller never sees a
        // partial selection.
        SelectedModifiers = selectedModifiers;
        DialogResult = DialogResult.OK;
        Close();
    }
}
