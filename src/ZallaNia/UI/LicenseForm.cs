/*
 * Shows the machine code and the current license or trial status from a licensing service, and
 * lets the user submit a customer name and license key for activation. The constructor builds the
 * layout, wires both buttons and calls RefreshState; each activation attempt shows the service's
 * result message and then calls RefreshState again, so every field is reloaded from the service.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZallaNia.Models;

namespace ZallaNia.UI
{
    public sealed class LicenseForm : Form
    {
        private readonly Infrastructure.Licensing.LicensingService _licensingService;
        private readonly Label _statusLabel;
        private readonly TextBox _customerNameTextBox;
        private readonly TextBox _machineCodeTextBox;
        private readonly TextBox _licenseKeyTextBox;

        public LicenseForm(Infrastructure.Licensing.LicensingService licensingService)
        {
            _licensingService = licensingService;
            this.Text = a.r.볅();
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(700, 420);
            this.Font = UiStyle.BodyFont;
            // There are four rows: the status label, the read-only machine code, the license entry
            // area that takes all remaining height, and a 60-pixel button strip.
            TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 4, Padding = new Padding(16) };
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 80)); layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 70));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100)); layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 60));
            _statusLabel = new Label { Dock = DockStyle.Fill, Font = UiStyle.HeaderFont };
            _machineCodeTextBox = new TextBox { ReadOnly = true, Dock = DockStyle.Fill };
            _customerNameTextBox = new TextBox { Dock = DockStyle.Top };
            _licenseKeyTextBox = new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };
            Panel machinePanel = UiStyle.CreatePanel(); machinePanel.Dock = DockStyle.Fill; machinePanel.Controls.Add(_machineCodeTextBox); machinePanel.Controls.Add(new Label { Text = a.r.벨(), Dock = DockStyle.Top, Height = 24, Font = UiStyle.HeaderFont });
            // Controls docked to the top stack in reverse order of adding, so this panel reads top
            // to bottom as the last label, the customer name box, the other label, then the key
            // box filling the rest; reordering these Add calls changes the layout.
            Panel licensePanel = UiStyle.CreatePanel(); licensePanel.Dock = DockStyle.Fill; licensePanel.Controls.Add(_licenseKeyTextBox); licensePanel.Controls.Add(new Label { Text = a.r.볳(), Dock = DockStyle.Top, Height = 24, Font = UiStyle.HeaderFont }); licensePanel.Controls.Add(_customerNameTextBox); licensePanel.Controls.Add(new Label { Text = a.r.벙(), Dock = DockStyle.Top, Height = 24, Font = UiStyle.HeaderFont });
            // With right-to-left flow the first button added, Activate, sits at the far right and
            // Close to its left.
            FlowLayoutPanel buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
            Button activateButton = UiStyle.CreatePrimaryButton(a.r.번()); activateButton.Click += OnActivateClick;
            Button closeButton = UiStyle.CreateSecondaryButton(a.r.벧()); closeButton.Click += OnCloseClick;
            buttonPanel.Controls.Add(activateButton); buttonPanel.Controls.Add(closeButton);
            layout.Controls.Add(_statusLabel, 0, 0); layout.Controls.Add(machinePanel, 0, 1); layout.Controls.Add(licensePanel, 0, 2); layout.Controls.Add(buttonPanel, 0, 3);
            this.Controls.Add(layout);
            // Fills the fields from the service before the form is first shown.
            this.RefreshState();
        }

        private void OnActivateClick(object sender, EventArgs e)
        {
            // The customer name is trimmed, but the key text is passed exactly as typed.
            ActivationResult result = _licensingService.Activate(_licenseKeyTextBox.Text, _customerNameTextBox.Text.Trim());
            MessageBox.Show(this, result.Message, a.r.베(), MessageBoxButtons.OK, result.Success ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
            // Reloading overwrites both input boxes with the stored customer name and installed
            // key, so a rejected key the user typed is replaced.
            this.RefreshState();
        }

        private void RefreshState()
        {
            RuntimeLicenseState state = _licensingService.GetRuntimeState();
            _machineCodeTextBox.Text = state.MachineIdentity.MachineCode;
            _customerNameTextBox.Text = state.LicenseInfo.CustomerName;
            _licenseKeyTextBox.Text = state.LicenseInfo.InstalledLicenseKey;
            // When unlicensed, the trial status message is inserted into a format string instead
            // of using the fixed licensed text.
            _statusLabel.Text = state.IsLicensed ? a.r.벒() : string.Format(a.r.벂(), state.TrialStatus.StatusMessage);
            _statusLabel.ForeColor = state.IsLicensed ? UiStyle.PrimaryBlue : Color.DarkGoldenrod;
        }

        private void OnCloseClick(object sender, EventArgs e) { Close(); }
    }
}
