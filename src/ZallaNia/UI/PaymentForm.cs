/*
 * Builds a dialog that records how an order is paid. It shows the order total and offers a cash or
 * card choice, receipt and kitchen-ticket print options, and a free-text reference. The
 * constructor sets PaymentRequest to a default with the order total, cash and receipt printing, so
 * the property is set even when the user cancels. OnPayClicked replaces it with a new request
 * built from the controls, keeps the same amount, and closes with OK. The caller should check
 * DialogResult before acting on PaymentRequest.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZallaNia.Models;

namespace ZallaNia.UI;

public sealed class PaymentForm : Form
{
    private readonly RadioButton _cashRadio;
    private readonly RadioButton _cardRadio;
    private readonly CheckBox _printReceiptCheckBox;
    private readonly CheckBox _printKitchenCheckBox;
    private readonly TextBox _referenceTextBox;

    public PaymentForm(OrderAggregate order)
    {
        Text = "Take Payment";
        StartPosition = FormStartPosition.CenterParent;
        Size = new Size(440, 460);
        MinimumSize = new Size(440, 460);
        Font = UiStyle.BodyFont;

        var layout = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            RowCount = 4,
            ColumnCount = 1,
            Padding = new Padding(14),
        };
        // Fixed rows for the total (80), the method (110) and the options (140); the button row
        // takes the remaining height.
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 80));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 110));
        layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 140));
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

        var totalPanel = UiStyle.CreatePanel();
        totalPanel.Dock = DockStyle.Fill;
        // The C2 format uses the current culture's currency with two decimals, for example 12.5
        // shows as $12.50 under en-US.
        totalPanel.Controls.Add(new Label
        {
            Dock = DockStyle.Fill,
            Font = new Font(Strings.FontFamily, 18, FontStyle.Bold),
            Text = $"Amount Due {order.Order.Total:C2}",
            TextAlign = ContentAlignment.MiddleCenter,
        });

        var methodPanel = UiStyle.CreatePanel();
        methodPanel.Dock = DockStyle.Fill;
        // Both radios share methodPanel as their parent, so checking one clears the other; Cash
        // starts selected, matching the default PaymentRequest.
        _cashRadio = new RadioButton
        {
            Text = "Cash",
            Checked = true,
            Dock = DockStyle.Top,
            Height = 28,
        };
        _cardRadio = new RadioButton
        {
            Text = "Card",
            Dock = DockStyle.Top,
            Height = 28,
        };
        // Top-docked controls stack in reverse order of adding, so the later label sits at the
        // top, Cash below it and Card at the bottom.
        methodPanel.Controls.Add(_cardRadio);
        methodPanel.Controls.Add(_cashRadio);
        methodPanel.Controls.Add(new Label
        {
            Text = "Payment Method",
            Dock = DockStyle.Top,
            Height = 24,
            Font = UiStyle.HeaderFont,
        });

        var optionsPanel = UiStyle.CreatePanel();
        optionsPanel.Dock = DockStyle.Fill;
        var optionsLayout = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 4,
        };
        // Two 30 px rows for the checkboxes, a 24 px caption row, and the rest for the reference
        // box.
        optionsLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
        optionsLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
        optionsLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 24));
        optionsLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        // Checked by default, in line with PrintReceipt = true in the default request.
        _printReceiptCheckBox = new CheckBox
        {
            Text = "Print Customer Receipt",
            Checked = true,
            Dock = DockStyle.Fill,
            AutoSize = true,
            Margin = new Padding(0, 0, 0, 4),
        };
        _printKitchenCheckBox = new CheckBox
        {
            Text = "Print Kitchen Ticket",
            Checked = false,
            Dock = DockStyle.Fill,
            AutoSize = true,
            Margin = new Padding(0, 0, 0, 6),
        };
        _referenceTextBox = new TextBox
        {
            Dock = DockStyle.Fill,
            Margin = new Padding(0, 4, 0, 0),
        };
        optionsLayout.Controls.Add(_printReceiptCheckBox, 0, 0);
        optionsLayout.Controls.Add(_printKitchenCheckBox, 0, 1);
        optionsLayout.Controls.Add(new Label
        {
            Text = "Card Reference / Receipt Note",
            Dock = DockStyle.Fill,
            TextAlign = ContentAlignment.BottomLeft,
        }, 0, 2);
        optionsLayout.Controls.Add(_referenceTextBox, 0, 3);

        optionsPanel.Controls.Add(optionsLayout);

        var actionsPanel = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            FlowDirection = FlowDirection.RightToLeft,
        };
        var payButton = UiStyle.CreatePrimaryButton("Pay");
        payButton.Click += OnPayClicked;
        var cancelButton = UiStyle.CreateSecondaryButton("Cancel");
        cancelButton.Click += (_, _) =>
        {
            DialogResult = DialogResult.Cancel;
            Close();
        };
        actionsPanel.Controls.Add(payButton);
        actionsPanel.Controls.Add(cancelButton);

        layout.Controls.Add(totalPanel, 0, 0);
        layout.Controls.Add(methodPanel, 0, 1);
        layout.Controls.Add(optionsPanel, 0, 2);
        layout.Controls.Add(actionsPanel, 0, 3);
        Controls.Add(layout);

        // The initial request the caller sees if the dialog is cancelled; only Amount from it is
        // carried into the request built on Pay.
        PaymentRequest = new PaymentRequest
        {
            Amount = order.Order.Total,
            PaymentType = PaymentType.Cash,
            PrintReceipt = true,
        };
    }

    public PaymentRequest PaymentRequest { get; private set; }

    private void OnPayClicked(object? sender, EventArgs e)
    {
        // No control edits the amount, so Amount is copied from the constructor's request, which
        // is the order total.
        PaymentRequest = new PaymentRequest
        {
            Amount = PaymentRequest.Amount,
            PaymentType = _cashRadio.Checked ? PaymentType.Cash : PaymentType.CardPaidExternally,
            Reference = _referenceTextBox.Text.Trim(),
            PrintReceipt = _printReceiptCheckBox.Checked,
            PrintKitchenTicket = _printKitchenCheckBox.Checked,
        };
        DialogResult = DialogResult.OK;
        Close();
    }
}
