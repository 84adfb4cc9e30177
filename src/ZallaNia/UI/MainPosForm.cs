/*
 * A point-of-sale main window. It builds a header of action buttons, a scrollable work area, and a
 * status bar that shows the license state. The work area holds tables and held orders on the left,
 * category and menu buttons in the middle, and the current order's grid, totals and line actions
 * on the right. All order state lives in _currentOrder: each handler calls an OrderService method,
 * swaps in a freshly fetched aggregate and redraws through RefreshOrderScreen, while the table,
 * category and menu buttons are rebuilt from service queries. The constructor has to create every
 * control before its final RefreshUi call, because the refresh methods write straight into those
 * controls.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZallaNia.Models;
using ZallaNia.Services;

namespace ZallaNia.UI
{
    public sealed class MainPosForm : Form
    {
        /// <summary>
        /// Source of every service the form calls (orders, catalog, payment, licensing, settings,
        /// reports), so all data shown here comes from it.
        /// </summary>
        private readonly BootstrapContext _context;
        private readonly Label _statusLabel;
        /// <summary>
        /// These fields are assigned inside the Build* helpers rather than in the constructor body,
        /// so they cannot be readonly. They are only usable after BuildContent has run.
        /// </summary>
        private Label _currentOrderLabel;
        private FlowLayoutPanel _tablePanel;
        private FlowLayoutPanel _categoryPanel;
        private FlowLayoutPanel _menuPanel;
        private ListBox _heldOrdersList;
        private DataGridView _orderGrid;
        private Label _subtotalValue;
        private Label _taxValue;
        private Label _totalValue;

        /// <summary>
        /// Null means no order is selected. Handlers replace it with a freshly fetched aggregate
        /// after every change, so the grid and totals always reflect the service's latest values.
        /// </summary>
        private OrderAggregate? _currentOrder;
        /// <summary>
        /// Zero means no category is chosen, and RefreshMenuItems then shows no menu buttons.
        /// </summary>
        private long _selectedCategoryId;

        public MainPosForm(BootstrapContext context)
        {
            _context = context;
            Text = Strings.AppTitle;
            StartPosition = FormStartPosition.CenterScreen;
            WindowState = FormWindowState.Maximized;
            // The content area below expects at least 1760 px of width and scrolls horizontally
            // when the window is narrower, so this minimum only bounds the outer frame.
            MinimumSize = new Size(1366, 840);
            BackColor = UiStyle.PanelBlue;
            Font = UiStyle.BodyFont;

            var root = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 3,
                ColumnCount = 1,
                BackColor = UiStyle.PanelBlue
            };
            // The header is fixed at 72 px and the status bar at 38 px. The middle row takes all
            // remaining height.
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 72f));
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 38f));

            var header = BuildHeader();
            // BuildContent assigns _tablePanel, _menuPanel, _orderGrid and the total labels, all
            // of which RefreshUi later writes to.
            var content = BuildContent();
            _statusLabel = new Label
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(10, 8, 10, 0),
                Font = UiStyle.BodyFont
            };

            root.Controls.Add(header, 0, 0);
            root.Controls.Add(content, 0, 1);
            root.Controls.Add(_statusLabel, 0, 2);
            Controls.Add(root);

            // RefreshUi must stay last, because it fills the labels, panels, grid and _statusLabel
            // created above.
            RefreshUi();
        }

        private Control BuildHeader()
        {
            var header = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = UiStyle.SurfaceWhite,
                Padding = new Padding(12)
            };

            var title = new Label
            {
                Text = Strings.AppTitle,
                AutoSize = true,
                Font = new Font(Strings.FontFamily, 18f, FontStyle.Bold),
                ForeColor = UiStyle.PrimaryBlue,
                Location = new Point(10, 16)
            };

            // With right-to-left flow the first button added sits at the far right, so License
            // ends up rightmost and New Order leftmost.
            var actions = new FlowLayoutPanel
            {
                Dock = DockStyle.Right,
                Width = 860,
                FlowDirection = FlowDirection.RightToLeft
            };

            var licenseButton = UiStyle.CreateSecondaryButton(Strings.License);
            licenseButton.Click += OnLicenseStatusClick;

            var settingsButton = UiStyle.CreateSecondaryButton(Strings.Settings);
            settingsButton.Click += OnSettingsClick;

            var reportsButton = UiStyle.CreateSecondaryButton(Strings.Reports);
            reportsButton.Click += OnReportsClick;

            var managementButton = UiStyle.CreateSecondaryButton(Strings.Management);
            managementButton.Click += OnManagementClick;

            var newOrderButton = UiStyle.CreatePrimaryButton(Strings.NewOrder);
            newOrderButton.Click += OnNewOrderClick;

            actions.Controls.Add(licenseButton);
            actions.Controls.Add(settingsButton);
            actions.Controls.Add(reportsButton);
            actions.Controls.Add(managementButton);
            actions.Controls.Add(newOrderButton);

            header.Controls.Add(actions);
            header.Controls.Add(title);
            return header;
        }

        private Control BuildContent()
        {
            // Auto scroll with a 1760 px minimum makes a small window show scroll bars instead of
            // squeezing the three columns.
            var container = new Panel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                BackColor = UiStyle.PanelBlue,
                AutoScrollMinSize = new Size(1760, 720)
            };

            // This panel is docked to the top with an explicit height, and the container's Resize
            // handler keeps its size in step with the viewport.
            var content = new Panel
            {
                Dock = DockStyle.Top,
                Height = 1000,
                MinimumSize = new Size(1760, 0),
                BackColor = UiStyle.PanelBlue
            };

            var split = new SplitContainer
            {
                Dock = DockStyle.Fill,
                FixedPanel = FixedPanel.Panel1
            };
            split.Panel1.Controls.Add(BuildLeftPanel());
            split.Panel2.Controls.Add(BuildRightPanel());
            // The left column aims for 360 px but gives way so the right side keeps 1200 px, and
            // it never goes below 300 px. For example, a split width of 1764 with a 4 px splitter
            // gives a total of 1760, a maximum left width of 560 and a target of 360. A total of
            // 1400 gives a maximum of max(200, 300) = 300, so the target is 300.
            split.Resize += (_, _) =>
            {
                const int preferredOrderPanelWidth = 1200;
                const int preferredMenuPanelWidth = 360;

                // The 500 px floor keeps the arithmetic meaningful while the control is still
                // being laid out at a tiny size.
                int totalWidth = Math.Max(split.Width - split.SplitterWidth, 500);
                int maximumLeftPanelWidth = Math.Max(totalWidth - preferredOrderPanelWidth, 300);
                int targetLeftPanelWidth = Math.Max(300, Math.Min(preferredMenuPanelWidth, maximumLeftPanelWidth));

                // SplitterDistance has to be smaller than the available width, otherwise setting
                // it throws.
                if (targetLeftPanelWidth < totalWidth)
                    split.SplitterDistance = targetLeftPanelWidth;
            };

            content.Controls.Add(split);
            container.Controls.Add(content);
            // The content grows with the viewport but never shrinks below 1760 × 720. The scroll
            // minimum follows its height, so a vertical scroll bar appears only when the client
            // area is shorter than 720 px.
            container.Resize += (_, _) =>
            {
                content.Height = Math.Max(container.ClientSize.Height, 720);
                content.Width = Math.Max(container.ClientSize.Width, 1760);
                container.AutoScrollMinSize = new Size(1760, content.Height);
            };
            return container;
        }

        private Control BuildLeftPanel()
        {
            var layout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 2,
                ColumnCount = 1,
                Padding = new Padding(10),
                RowStyles =
                {
                    new RowStyle(SizeType.Percent, 65f),
                    new RowStyle(SizeType.Percent, 35f)
                }
            };

            var tablePanel = UiStyle.CreatePanel();
            tablePanel.Dock = DockStyle.Fill;
            tablePanel.Controls.Add(new Label
            {
                Text = Strings.Tables,
                Dock = DockStyle.Top,
                Height = 26,
                Font = UiStyle.HeaderFont
            });
            _tablePanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true
            };
            tablePanel.Controls.Add(_tablePanel);
            // Brought to the front so it docks after the top label and fills the space below it.
            _tablePanel.BringToFront();

            var heldPanel = UiStyle.CreatePanel();
            heldPanel.Dock = DockStyle.Fill;
            heldPanel.Controls.Add(new Label
            {
                Text = Strings.HeldOrders,
                Dock = DockStyle.Top,
                Height = 26,
                Font = UiStyle.HeaderFont
            });
            _heldOrdersList = new ListBox
            {
                Dock = DockStyle.Fill,
                Font = UiStyle.BodyFont,
                ItemHeight = 24
            };
            // Double-clicking a held order makes it the current order again.
            _heldOrdersList.DoubleClick += OnHeldOrderDoubleClick;
            heldPanel.Controls.Add(_heldOrdersList);
            _heldOrdersList.BringToFront();

            layout.Controls.Add(tablePanel, 0, 0);
            layout.Controls.Add(heldPanel, 0, 1);
            return layout;
        }

        private Control BuildRightPanel()
        {
            var split = new SplitContainer
            {
                Dock = DockStyle.Fill,
                FixedPanel = FixedPanel.Panel2
            };
            // The order column stays at 420 px while the menu column aims for 880 px and never
            // drops below 760 px. For example, a total of 1300 gives a maximum left width of 880
            // and a target of 880. A total of 1100 gives max(680, 760) = 760, so the menu column
            // shrinks to 760 and the order column gets 340 px. The 960 floor applies while sizes
            // are still tiny.
            split.Resize += (_, _) =>
            {
                const int preferredLeftPanelWidth = 880;
                const int minimumLeftPanelWidth = 760;
                const int preferredRightPanelWidth = 420;

                int totalWidth = Math.Max(split.Width - split.SplitterWidth, 960);
                int maximumLeftPanelWidth = Math.Max(totalWidth - preferredRightPanelWidth, minimumLeftPanelWidth);
                int targetLeftPanelWidth = Math.Max(minimumLeftPanelWidth, Math.Min(preferredLeftPanelWidth, maximumLeftPanelWidth));

                if (targetLeftPanelWidth < totalWidth)
                    split.SplitterDistance = targetLeftPanelWidth;
            };
            split.Panel1.Controls.Add(BuildMenuCardPanel());
            split.Panel2.Controls.Add(BuildOrderCardPanel());
            return split;
        }

        private Control BuildMenuCardPanel()
        {
            var layout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 3,
                ColumnCount = 1,
                Padding = new Padding(10),
                RowStyles =
                {
                    new RowStyle(SizeType.Absolute, 44f),
                    new RowStyle(SizeType.Absolute, 80f),
                    new RowStyle(SizeType.Percent, 100f)
                }
            };

            // Filled by RefreshOrderScreen with the order number, order type, and either the table
            // or the customer.
            _currentOrderLabel = new Label
            {
                Dock = DockStyle.Fill,
                Font = new Font(Strings.FontFamily, 14f, FontStyle.Bold),
                ForeColor = UiStyle.PrimaryBlue,
                TextAlign = ContentAlignment.MiddleLeft
            };

            var categoryPanel = UiStyle.CreatePanel();
            categoryPanel.Dock = DockStyle.Fill;
            _categoryPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true
            };
            categoryPanel.Controls.Add(_categoryPanel);

            var menuPanel = UiStyle.CreatePanel();
            menuPanel.Dock = DockStyle.Fill;
            _menuPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true
            };
            menuPanel.Controls.Add(_menuPanel);

            layout.Controls.Add(_currentOrderLabel, 0, 0);
            layout.Controls.Add(categoryPanel, 0, 1);
            layout.Controls.Add(menuPanel, 0, 2);
            return layout;
        }

        private Control BuildOrderCardPanel()
        {
            var panel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 3,
                ColumnCount = 1,
                Padding = new Padding(10),
                RowStyles =
                {
                    new RowStyle(SizeType.Percent, 100f),
                    new RowStyle(SizeType.Absolute, 120f),
                    new RowStyle(SizeType.Absolute, 160f)
                }
            };

            // AutoGenerateColumns is off, so only the four columns below appear. Each binds by
            // DataPropertyName to a property of the anonymous rows built in RefreshOrderScreen,
            // and renaming one side alone leaves that column empty.
            _orderGrid = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AutoGenerateColumns = false,
                AllowUserToAddRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                RowTemplate = { Height = 34 }
            };
            // The fill weights 15 : 45 : 80 : 20 split the grid width out of 160, so the modifier
            // and note column gets half of it.
            _orderGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = Strings.QuantityShort, DataPropertyName = "Quantity", FillWeight = 15 });
            _orderGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = Strings.Item, DataPropertyName = "Name", FillWeight = 45 });
            _orderGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = Strings.ModifierNote, DataPropertyName = "ModifierText", FillWeight = 80 });
            _orderGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = Strings.LineTotal, DataPropertyName = "LineTotal", FillWeight = 20 });

            var totalsPanel = UiStyle.CreatePanel();
            totalsPanel.Dock = DockStyle.Fill;
            var totals = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 3
            };
            totals.Controls.Add(new Label { Text = Strings.Subtotal, Dock = DockStyle.Fill }, 0, 0);
            totals.Controls.Add(new Label { Text = Strings.Tax, Dock = DockStyle.Fill }, 0, 1);
            totals.Controls.Add(new Label { Text = Strings.LineTotal, Dock = DockStyle.Fill, Font = UiStyle.HeaderFont }, 0, 2);
            _subtotalValue = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleRight };
            _taxValue = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleRight };
            _totalValue = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleRight, Font = UiStyle.HeaderFont };
            totals.Controls.Add(_subtotalValue, 1, 0);
            totals.Controls.Add(_taxValue, 1, 1);
            totals.Controls.Add(_totalValue, 1, 2);
            totalsPanel.Controls.Add(totals);

            var actionPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true
            };

            var plusOne = UiStyle.CreateSecondaryButton(Strings.IncreaseQuantity);
            // Both buttons share one handler that adds a signed delta to the selected line's
            // quantity.
            plusOne.Click += (_, _) => UpdateSelectedLineQuantity(1);
            var minusOne = UiStyle.CreateSecondaryButton(Strings.DecreaseQuantity);
            minusOne.Click += (_, _) => UpdateSelectedLineQuantity(-1);
            var noteButton = UiStyle.CreateSecondaryButton(Strings.EditNote);
            noteButton.Click += (_, _) => EditSelectedLineNote();
            var holdButton = UiStyle.CreateSecondaryButton(Strings.HoldOrder);
            holdButton.Click += (_, _) => HoldCurrentOrder();
            var clearButton = UiStyle.CreateSecondaryButton(Strings.ClearOrder);
            clearButton.Click += (_, _) => ClearCurrentOrder();
            var payButton = UiStyle.CreatePrimaryButton(Strings.Pay);
            payButton.Click += (_, _) => PayCurrentOrder();

            actionPanel.Controls.Add(plusOne);
            actionPanel.Controls.Add(minusOne);
            actionPanel.Controls.Add(noteButton);
            actionPanel.Controls.Add(holdButton);
            actionPanel.Controls.Add(clearButton);
            actionPanel.Controls.Add(payButton);

            panel.Controls.Add(_orderGrid, 0, 0);
            panel.Controls.Add(totalsPanel, 0, 1);
            panel.Controls.Add(actionPanel, 0, 2);
            return panel;
        }

        /// <summary>
        /// Full redraw used after holding, paying or managing the catalog. RefreshCategories resets
        /// the selected category to the first one, so the menu returns to that category after any
        /// full refresh.
        /// </summary>
        private void RefreshUi()
        {
            RefreshTablesPanel();
            RefreshHeldOrders();
            RefreshCategories();
            RefreshOrderScreen();
            RefreshLicenseStatus();
        }

        private void RefreshTablesPanel()
        {
            // Buttons are rebuilt from scratch every time, so old click handlers go away with the
            // old buttons, which are disposed.
            ClearAndDispose(_tablePanel);
            foreach (var table in _context.OrderService.GetTableStatus())
            {
                var button = UiStyle.CreateSecondaryButton(table.Table.Name);
                button.Width = 145;
                button.Height = 80;
                // Tables with an active order get a light green tint and show the order total.
                // Free tables stay white.
                button.BackColor = table.ActiveOrder is null ? Color.White : Color.FromArgb(224, 242, 224);
                button.Text = table.ActiveOrder is null
                    ? string.Format(Strings.TableButtonFreeFormat, table.Table.Name)
                    : string.Format(Strings.TableButtonOccupiedFormat, table.Table.Name, table.ActiveOrder.Total);
                // A foreach loop variable is fresh on each iteration, so each button's handler
                // captures its own table id.
                button.Click += (_, _) => StartOrResumeTableOrder(table.Table.RestaurantTableId);
                _tablePanel.Controls.Add(button);
            }
        }

        private void RefreshHeldOrders()
        {
            // Rebinding the list replaces its items. OnHeldOrderDoubleClick expects those items to
            // be HeldOrderView objects.
            _heldOrdersList.DataSource = _context.OrderService.GetHeldOrders();
        }

        private void RefreshCategories()
        {
            var categories = _context.CatalogService.GetActiveCategories();
            // Selects the first active category on every refresh, or 0 when there are none, which
            // leaves the menu empty.
            _selectedCategoryId = categories.Count == 0 ? 0 : categories[0].CategoryId;

            ClearAndDispose(_categoryPanel);
            foreach (var category in categories)
            {
                var button = UiStyle.CreateSecondaryButton(category.Name);
                button.Width = 140;
                // A category click only switches the menu buttons. The category buttons themselves
                // are left as they are.
                button.Click += (_, _) =>
                {
                    _selectedCategoryId = category.CategoryId;
                    RefreshMenuItems();
                };
                _categoryPanel.Controls.Add(button);
            }

            RefreshMenuItems();
        }

        private void RefreshMenuItems()
        {
            ClearAndDispose(_menuPanel);
            // Zero or negative means no category, so the menu stays empty after the old buttons
            // are disposed.
            if (_selectedCategoryId <= 0)
                return;

            foreach (var item in _context.CatalogService.GetActiveMenuItems(_selectedCategoryId))
            {
                var button = new Button
                {
                    Width = 180,
                    Height = 92,
                    Text = string.Format(Strings.TableButtonOccupiedFormat, item.Name, item.BasePrice),
                    BackColor = Color.White,
                    FlatStyle = FlatStyle.Flat,
                    Font = UiStyle.HeaderFont,
                    Margin = new Padding(8)
                };
                button.Click += (_, _) => AddMenuItemToCurrentOrder(item.MenuItemId);
                _menuPanel.Controls.Add(button);
            }
        }

        /// <summary>
        /// Removing a control from its panel does not release its window handle, so the rebuilt
        /// buttons are disposed as well.
        /// </summary>
        private static void ClearAndDispose(Control panel)
        {
            // The children are copied to a list first, so disposing them doesn't change the
            // Controls collection while it is being walked. The clear detaches them before
            // disposal.
            var oldControls = panel.Controls.Cast<Control>().ToList();
            panel.Controls.Clear();
            oldControls.ForEach(x => x.Dispose());
        }

        private void StartOrResumeTableOrder(long tableId)
        {
            // The service either returns the table's existing active order or opens a new one, so
            // clicking an occupied table resumes its order.
            _currentOrder = _context.OrderService.StartOrResumeTableOrder(tableId);
            RefreshOrderScreen();
            // The table buttons are rebuilt so a newly opened table shows as occupied.
            RefreshTablesPanel();
        }

        private void StartCounterOrder()
        {
            // The prompt is pre-filled with a default name, and whatever it returns becomes the
            // counter order's customer name. Counter orders have no table, so the table panel is
            // not rebuilt here.
            var customerName = InputDialog.Prompt(Strings.CounterOrderPrompt, Strings.CounterOrderTitle, Strings.CounterOrderDefaultName);
            _currentOrder = _context.OrderService.StartCounterOrder(customerName);
            RefreshOrderScreen();
        }

        private void OnHeldOrderDoubleClick(object? sender, EventArgs e)
        {
            // Does nothing when no item is selected or the selection is not a HeldOrderView.
            if (_heldOrdersList.SelectedItem is not HeldOrderView heldOrder)
                return;

            _currentOrder = _context.OrderService.GetOrder(heldOrder.OrderId);
            // Reopening takes the order out of the held list, so both the held list and the tables
            // are rebuilt afterwards.
            _context.OrderService.ReopenOrder(_currentOrder);
            RefreshOrderScreen();
            RefreshTablesPanel();
            RefreshHeldOrders();
        }

        private void AddMenuItemToCurrentOrder(long menuItemId)
        {
            if (_currentOrder is null)
            {
                MessageBox.Show(this, Strings.NoActiveOrder, Strings.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // A menu item whose detail can no longer be found is ignored without a message.
            var detail = _context.CatalogService.GetMenuItemDetail(menuItemId);
            if (detail is null)
                return;

            // Only items with modifier groups open the selection dialog. Cancelling it adds
            // nothing.
            if (detail.ModifierGroups.Count > 0)
            {
                using var modifierDialog = new ModifierSelectionForm(detail);
                if (modifierDialog.ShowDialog(this) != DialogResult.OK)
                    return;

                _context.OrderService.AddItem(_currentOrder, detail, modifierDialog.SelectedModifiers, modifierDialog.LineNote);
            }
            else
            {
                // Items without modifiers are added with no modifiers and an empty note.
                _context.OrderService.AddItem(_currentOrder, detail, null, string.Empty);
            }

            // The order is reloaded because AddItem changes its lines and totals on the service
            // side.
            _currentOrder = _context.OrderService.GetOrder(_currentOrder.Order.OrderId);
            RefreshOrderScreen();
            RefreshTablesPanel();
        }

        private void UpdateSelectedLineQuantity(int delta)
        {
            if (_currentOrder is null || _orderGrid.CurrentRow is null)
                return;

            // The grid row index is used directly as an index into Items. This works only because
            // RefreshOrderScreen binds the rows in the same order as Items, without filtering or
            // sorting.
            int rowIndex = _orderGrid.CurrentRow.Index;
            int currentQty = _currentOrder.Items[rowIndex].Item.Quantity;
            // The new absolute quantity is sent without clamping. For example, a quantity of 1
            // with a delta of −1 sends 0.
            _context.OrderService.UpdateQuantity(_currentOrder, rowIndex, currentQty + delta);
            _currentOrder = _context.OrderService.GetOrder(_currentOrder.Order.OrderId);
            RefreshOrderScreen();
            RefreshTablesPanel();
        }

        private void EditSelectedLineNote()
        {
            if (_currentOrder is null || _orderGrid.CurrentRow is null)
                return;

            int rowIndex = _orderGrid.CurrentRow.Index;
            // The prompt opens with the line's current note, and the returned text replaces that
            // note.
            string updatedNote = InputDialog.Prompt(
                Strings.NoteDialogPrompt,
                Strings.NoteDialogTitle,
                _currentOrder.Items[rowIndex].Item.Note);

            _context.OrderService.UpdateNote(_currentOrder, rowIndex, updatedNote);
            _currentOrder = _context.OrderService.GetOrder(_currentOrder.Order.OrderId);
            RefreshOrderScreen();
        }

        private void HoldCurrentOrder()
        {
            if (_currentOrder is null)
                return;

            // After holding, the order leaves the screen and a full refresh shows it in the held
            // list and updates the tables.
            _context.OrderService.HoldOrder(_currentOrder);
            _currentOrder = null;
            RefreshUi();
        }

        private void PayCurrentOrder()
        {
            if (_currentOrder is null)
                return;

            // The payment dialog builds the PaymentRequest. If it closes with anything other than
            // OK, the order stays current and unpaid.
            using var paymentForm = new PaymentForm(_currentOrder);
            if (paymentForm.ShowDialog(this) != DialogResult.OK)
                return;

            var result = _context.PaymentService.CompleteOrderPayment(_currentOrder, paymentForm.PaymentRequest);
            // The outcome message is shown whether payment succeeds or fails. On failure the order
            // remains selected so payment can be tried again.
            MessageBox.Show(this, result.Message, Strings.AppTitle, MessageBoxButtons.OK, result.Success ? MessageBoxIcon.Information : MessageBoxIcon.Warning);

            if (result.Success)
            {
                _currentOrder = null;
                RefreshUi();
            }
        }

        private void ClearCurrentOrder()
        {
            // Only deselects the order locally. No service call is made, so a table order stays
            // active and can be resumed from its table button.
            _currentOrder = null;
            RefreshOrderScreen();
        }

        private void RefreshOrderScreen()
        {
            // Reloads the order so totals match the service, and keeps the old copy if the lookup
            // returns null.
            if (_currentOrder is not null)
                _currentOrder = _context.OrderService.GetOrder(_currentOrder.Order.OrderId) ?? _currentOrder;

            // Shows the table reference when a table id is set. Otherwise it shows the customer
            // name, or the no-table text when that is null.
            _currentOrderLabel.Text = _currentOrder is null
                ? Strings.NoOrderSelected
                : string.Format(Strings.CurrentOrderFormat,
                    _currentOrder.Order.OrderNumber,
                    _currentOrder.Order.OrderType,
                    _currentOrder.Order.RestaurantTableId.HasValue
                        ? Strings.TableReference + _currentOrder.Order.RestaurantTableId.Value
                        : _currentOrder.Order.CustomerName ?? Strings.NoTableAttached);

            if (_currentOrder is null)
            {
                // With no order, the grid is unbound and all three totals show zero in the money
                // format.
                _orderGrid.DataSource = null;
                _subtotalValue.Text = 0m.ToString(Strings.MoneyFormat);
                _taxValue.Text = 0m.ToString(Strings.MoneyFormat);
                _totalValue.Text = 0m.ToString(Strings.MoneyFormat);
                return;
            }

            // Property names in this projection must match the grid columns' DataPropertyName
            // values. LineTotal is pre-formatted as a string so the grid shows money formatting.
            var lines = _currentOrder.Items.Select(item => new
            {
                Quantity = item.Item.Quantity,
                Name = item.Item.MenuItemName,
                ModifierText = BuildModifierText(item),
                LineTotal = item.Item.LineTotal.ToString(Strings.MoneyFormat)
            }).ToList();

            _orderGrid.DataSource = lines;
            _subtotalValue.Text = _currentOrder.Order.Subtotal.ToString(Strings.MoneyFormat);
            _taxValue.Text = _currentOrder.Order.TaxAmount.ToString(Strings.MoneyFormat);
            _totalValue.Text = _currentOrder.Order.Total.ToString(Strings.MoneyFormat);
        }

        private void RefreshLicenseStatus()
        {
            // The status bar shows the machine code when the product is licensed, in blue.
            // Otherwise it shows the trial status message, in dark goldenrod.
            var state = _context.LicensingService.GetRuntimeState();
            _statusLabel.Text = state.IsLicensed
                ? string.Format(Strings.ActivatedLine, state.MachineIdentity.MachineCode)
                : string.Format(Strings.TrialLine, state.TrialStatus.StatusMessage);
            _statusLabel.ForeColor = state.IsLicensed ? UiStyle.PrimaryBlue : Color.DarkGoldenrod;
        }

        /// <summary>
        /// Joins the modifier names, then adds the note after a separator. For example, modifiers A
        /// and B with note "x" give A, the join text, B, the separator, NoteLine and then "x". With
        /// no modifiers there is no separator, and a blank or whitespace note is left out.
        /// </summary>
        private static string BuildModifierText(OrderItemAggregate aggregate)
        {
            var parts = new System.Text.StringBuilder();
            if (aggregate.Modifiers.Count > 0)
                parts.Append(string.Join(Strings.ModifierJoin, aggregate.Modifiers.Select(m => m.ModifierName)));

            if (!string.IsNullOrWhiteSpace(aggregate.Item.Note))
            {
                if (parts.Length > 0)
                    parts.Append(Strings.NoteSeparator);
                parts.Append(Strings.NoteLine).Append(aggregate.Item.Note);
            }

            return parts.ToString();
        }

        private void OnLicenseStatusClick(object? sender, EventArgs e)
        {
            using var dialog = new LicenseForm(_context.LicensingService);
            dialog.ShowDialog(this);
            // The license dialog may change licensing state, so the status bar is read again once
            // it closes.
            RefreshLicenseStatus();
        }

        private void OnSettingsClick(object? sender, EventArgs e)
        {
            using var dialog = new SettingsForm(_context.SettingsService);
            dialog.ShowDialog(this);
            // After settings close, the current order is reloaded and redrawn from the service.
            RefreshOrderScreen();
        }

        private void OnReportsClick(object? sender, EventArgs e)
        {
            using var dialog = new ReportsForm(_context.ReportsService);
            dialog.ShowDialog(this);
        }

        private void OnManagementClick(object? sender, EventArgs e)
        {
            using var dialog = new ManagementForm(_context.CatalogService);
            dialog.ShowDialog(this);
            // Catalog changes can affect categories, menu items and tables, so everything is
            // rebuilt.
            RefreshUi();
        }

        private void OnNewOrderClick(object? sender, EventArgs e)
        {
            // The header's New Order button always starts a counter order. Table orders start from
            // the table buttons.
            StartCounterOrder();
        }
    }
}
