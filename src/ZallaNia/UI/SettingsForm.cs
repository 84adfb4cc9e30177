/*
 * Builds the settings dialog in code and writes back what it shows. The constructor reads the
 * stored AppSettings once, fills each control from them, and lays out a card of fields above a
 * fixed-height row of buttons. Save builds a new AppSettings from the controls as they stand,
 * passes it to the settings service and closes with OK. Cancel closes with Cancel and stores
 * nothing.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZallaNia.Models;
using ZallaNia.Services;

namespace ZallaNia.UI;

/// <summary>
/// Dialog for the tax rate, the receipt and kitchen printers, the receipt footer and kitchen
/// auto-print; Save stores all five through the settings service.
/// </summary>
public sealed class SettingsForm : Form
{
    private readonly SettingsService _settingsService;
    private readonly NumericUpDown _taxRateInput;
    private readonly ComboBox _receiptPrinterComboBox;
    private readonly ComboBox _kitchenPrinterComboBox;
    private readonly TextBox _receiptFooterTextBox;
    private readonly CheckBox _autoPrintKitchenCheckBox;

    public SettingsForm(SettingsService settingsService)
    {
        _settingsService = settingsService;
        var settings = settingsService.GetAppSettings();
        // The blank entry stands for the system default printer.
        var printers = new object[] { string.Empty }.Concat(settingsService.GetInstalledPrinters()).ToArray();

        Text = "Settings";
        StartPosition = FormStartPosition.CenterParent;
        Size = new Size(480, 420);
        MinimumSize = new Size(480, 420);
        Font = UiStyle.BodyFont;

        var layout = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            RowCount = 2,
            ColumnCount = 1,
            Padding = new Padding(14),
        };
        // The fields row takes whatever height the 60-pixel button row leaves.
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 60));

        // Minimum stays at its default of 0, so the rate is held to 0–100 with two decimals;
        // because Maximum is set before Value, a stored rate outside that range makes the Value
        // assignment throw ArgumentOutOfRangeException.
        _taxRateInput = new NumericUpDown
        {
            DecimalPlaces = 2,
            Maximum = 100m,
            Increment = .25m,
            Value = settings.TaxRatePercent,
        };
        _receiptPrinterComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        _receiptPrinterComboBox.Items.AddRange(printers);
        // SelectedItem only takes a name that is in the list, so a stored name that is not an
        // installed printer leaves the box with no selection, and Save then stores an empty string
        // because Convert.ToString returns empty for null.
        _receiptPrinterComboBox.SelectedItem = settings.ReceiptPrinterName;
        _kitchenPrinterComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        _kitchenPrinterComboBox.Items.AddRange(printers);
        _kitchenPrinterComboBox.SelectedItem = settings.KitchenPrinterName;
        _receiptFooterTextBox = new TextBox { Text = settings.ReceiptFooter };
        _autoPrintKitchenCheckBox = new CheckBox
        {
            Text = "Auto-print Kitchen Ticket",
            Checked = settings.AutoPrintKitchenTicket,
        };

        var fieldsPanel = UiStyle.CreatePanel();
        fieldsPanel.Dock = DockStyle.Fill;
        // Controls docked to the top stack in reverse order of adding, so the last pair added is
        // shown first.
        foreach (var (title, control) in new (string, Control)[]
        {
            (string.Empty, _autoPrintKitchenCheckBox),
            ("Receipt Footer", _receiptFooterTextBox),
            ("Kitchen Printer", _kitchenPrinterComboBox),
            ("Receipt Printer", _receiptPrinterComboBox),
            ("Tax Rate (%)", _taxRateInput),
        })
        {
            // Each control is added before its title; because of the reverse stacking, the title
            // shows above its control, and the checkbox, whose title is empty, gets no label.
            control.Dock = DockStyle.Top;
            fieldsPanel.Controls.Add(control);
            if (title.Length > 0)
            {
                fieldsPanel.Controls.Add(new Label { Text = title, Dock = DockStyle.Top, Height = 26, Font = UiStyle.HeaderFont, TextAlign = ContentAlignment.BottomLeft });
            }
        }

        // With right-to-left flow, Save, added first, sits at the right edge and Cancel sits to
        // its left.
        var actionsPanel = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            FlowDirection = FlowDirection.RightToLeft,
        };
        var saveButton = UiStyle.CreatePrimaryButton("Save");
        saveButton.Click += OnSaveClicked;
        var cancelButton = UiStyle.CreateSecondaryButton("Cancel");
        cancelButton.Click += (_, _) =>
        {
            DialogResult = DialogResult.Cancel;
            Close();
        };
        actionsPanel.Controls.Add(saveButton);
        actionsPanel.Controls.Add(cancelButton);

        layout.Controls.Add(fieldsPanel, 0, 0);
        layout.Controls.Add(actionsPanel, 0, 1);
        Controls.Add(layout);
    }

    /// <summary>
    /// The footer is trimmed before it is stored, while the printer names are stored exactly as
    /// listed; an empty name means the default printer.
    /// </summary>
    private void OnSaveClicked(object? sender, EventArgs e)
    {
        _settingsService.SaveAppSettings(new AppSettings
        {
            TaxRatePercent = _taxRateInput.Value,
            ReceiptPrinterName = Convert.ToString(_receiptPrinterComboBox.SelectedItem),
            KitchenPrinterName = Convert.ToString(_kitchenPrinterComboBox.SelectedItem),
            ReceiptFooter = _receiptFooterTextBox.Text.Trim(),
            AutoPrintKitchenTicket = _autoPrintKitchenCheckBox.Checked,
        });
        // This runs only after SaveAppSettings returns, so if the save throws, the dialog stays
        // open; a caller using ShowDialog reads OK only after a completed save.
        DialogResult = DialogResult.OK;
        Close();
    }
}
