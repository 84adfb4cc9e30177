/*
 * Shows a maximized window with one report for a chosen date and report type, pulled from
 * ReportsService. LoadReport runs once in the constructor, giving today's Daily Sales, and again
 * on each Load click. It passes the combo box text and the date to GetReportData and binds the
 * result to the grid. It then fills the summary box: a multi-line shift-close summary for "Zet
 * Report", and a one-line status for any other type. Changing the date or type alone does not
 * reload.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ZallaNia.Services;

namespace ZallaNia.UI;

public sealed class ReportsForm : Form
{
    private readonly ReportsService _reportsService;
    private readonly DateTimePicker _datePicker;
    private readonly ComboBox _reportTypeComboBox;
    private readonly DataGridView _reportGrid;
    private readonly TextBox _summaryTextBox;

    public ReportsForm(ReportsService reportsService)
    {
        _reportsService = reportsService;

        Text = "Reports";
        StartPosition = FormStartPosition.CenterParent;
        WindowState = FormWindowState.Maximized;
        Font = UiStyle.BodyFont;

        var layout = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 3,
            Padding = new Padding(14),
        };
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 60));
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 150));

        var topBar = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
        };
        _datePicker = new DateTimePicker
        {
            Width = 180,
            Value = DateTime.Today,
        };
        _reportTypeComboBox = new ComboBox
        {
            Width = 220,
            DropDownStyle = ComboBoxStyle.DropDownList,
        };
        // These exact strings go to GetReportData as the report type, and LoadReport compares
        // against "Zet Report" literally, so renaming an entry changes what is requested.
        _reportTypeComboBox.Items.AddRange(new object[]
        {
            "Daily Sales",
            "Item Sales",
            "Payments",
            "Tax",
            "Zet Report",
        });
        // Selecting the first entry ensures the constructor's LoadReport call has a report type.
        _reportTypeComboBox.SelectedIndex = 0;

        var loadButton = UiStyle.CreatePrimaryButton("Load");
        loadButton.Click += (_, _) => LoadReport();

        topBar.Controls.Add(new Label { Text = "Date", AutoSize = true, Margin = new Padding(6, 12, 4, 0) });
        topBar.Controls.Add(_datePicker);
        topBar.Controls.Add(new Label { Text = "Report", AutoSize = true, Margin = new Padding(6, 12, 4, 0) });
        topBar.Controls.Add(_reportTypeComboBox);
        topBar.Controls.Add(loadButton);

        // Columns are generated from the bound data's properties, so each report type can show a
        // different set of columns.
        _reportGrid = new DataGridView
        {
            Dock = DockStyle.Fill,
            AutoGenerateColumns = true,
            ReadOnly = true,
            AllowUserToAddRows = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
        };

        _summaryTextBox = new TextBox
        {
            Dock = DockStyle.Fill,
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Vertical,
        };

        layout.Controls.Add(topBar, 0, 0);
        layout.Controls.Add(_reportGrid, 0, 1);
        layout.Controls.Add(_summaryTextBox, 0, 2);
        Controls.Add(layout);

        // The first load runs after every control exists, because LoadReport reads the picker and
        // combo box and writes to the grid and summary box.
        LoadReport();
    }

    private void LoadReport()
    {
        // Keeps only the date part, so the service always gets midnight of the chosen day.
        var reportDate = _datePicker.Value.Date;
        var reportType = Convert.ToString(_reportTypeComboBox.SelectedItem);
        var data = _reportsService.GetReportData(reportType, reportDate);
        // Clearing the source first drops the old generated columns, so the next binding builds
        // columns that fit the new report.
        _reportGrid.DataSource = null;
        _reportGrid.DataSource = data;

        if (reportType == "Zet Report")
        {
            var summary = _reportsService.GetShiftCloseSummary(reportDate);
            // Each payment and each top item is joined onto its own line under its heading; an
            // empty list leaves a blank line after the heading.
            _summaryTextBox.Text = string.Join(Environment.NewLine, new[]
            {
                $"Closed Orders: {summary.DailySales.ClosedOrders}",
                $"Gross Sales: {summary.DailySales.GrossSales:C2}",
                $"Net Sales: {summary.DailySales.NetSales:C2}",
                $"Tax Collected: {summary.Tax.TaxCollected:C2}",
                string.Empty,
                "Payments:",
                string.Join(Environment.NewLine, summary.Payments.Select(x => $"{x.PaymentType}: {x.Amount:C2} ({x.PaymentCount})")),
                string.Empty,
                "Top Items:",
                string.Join(Environment.NewLine, summary.TopItems.Select(x => $"{x.ItemName}: {x.Quantity} / {x.GrossSales:C2}")),
            });
        }
        else
        {
            // The d format gives the current culture's short date.
            _summaryTextBox.Text = $"{reportType} loaded for {reportDate:d}.";
        }
    }
}
