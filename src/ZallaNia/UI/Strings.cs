/*
 * Holds the captions, prompts and formats of the main window so that forms can refer to them by
 * name. The format constants are composite formats for string.Format: {0}, {1} and {2} take the
 * caller's arguments in order, and a part after a colon formats that argument.
 */
namespace ZallaNia.UI
{
    /// <summary>
    /// Texts and formats of the main window.
    /// </summary>
    internal static class Strings
    {
        public const string AppTitle = "ZallaNia";
        public const string FontFamily = "Segoe UI";
        /// <summary>
        /// A custom numeric format with a literal dollar sign, at least one integer digit and
        /// exactly two decimals, so 3.5 shows as $3.50 and 12 as $12.00.
        /// </summary>
        public const string MoneyFormat = "$0.00";

        public const string NewOrder = "New Order";
        public const string Management = "Management";
        public const string Reports = "Reports";
        public const string Settings = "Settings";
        public const string License = "License";
        public const string Tables = "Tables";
        public const string HeldOrders = "Held Orders";

        // {0} is the table name; the occupied format adds {1}, the order total, and also serves
        // the menu item buttons with the item's price.
        public const string TableButtonFreeFormat = "{0}\nFree";
        /// <summary>
        /// The \n splits the button text over two lines, and {1:0.00} gives the amount two
        /// decimals; for example, Table 3 with a total of 4.25 reads Table 3 on one line and $4.25
        /// below it.
        /// </summary>
        public const string TableButtonOccupiedFormat = "{0}\n${1:0.00}";

        // Order number, order type, then the table reference or the customer name.
        public const string CurrentOrderFormat = "Order {0} - {1} - {2}";
        /// <summary>
        /// The trailing space lets a table name be appended directly after it.
        /// </summary>
        public const string TableReference = "Table ";
        public const string NoTableAttached = "No table";
        public const string NoOrderSelected = "No order selected";
        public const string NoActiveOrder = "Pick a table or press New Order first.";

        public const string QuantityShort = "Qty";
        public const string Item = "Item";
        public const string ModifierNote = "Modifiers / Note";
        public const string LineTotal = "Total";
        public const string Subtotal = "Subtotal";
        public const string Tax = "Tax";
        public const string ModifierJoin = ", ";
        public const string NoteSeparator = " | ";
        public const string NoteLine = "Note: ";

        public const string IncreaseQuantity = "+";
        public const string DecreaseQuantity = "-";
        public const string EditNote = "Edit Note";
        public const string HoldOrder = "Hold";
        public const string ClearOrder = "Clear";
        public const string Pay = "Pay";

        public const string CounterOrderTitle = "New Counter Order";
        public const string CounterOrderPrompt = "Customer name:";
        public const string CounterOrderDefaultName = "Walk-in";
        public const string NoteDialogTitle = "Line Note";
        public const string NoteDialogPrompt = "Note for the kitchen:";

        /// <summary>
        /// {0} takes the machine code. TrialLine contains only {0}, so whatever text is passed in
        /// comes out unchanged.
        /// </summary>
        public const string ActivatedLine = "Licensed. Machine code: {0}";
        public const string TrialLine = "{0}";
    }
}
