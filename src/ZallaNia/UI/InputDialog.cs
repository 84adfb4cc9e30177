/*
 * Shows a small modal form with a prompt label, a text box filled with the default value, and OK
 * and Cancel buttons, and returns the result as a string. OK returns the trimmed text. Closing in
 * any other way returns the default, untrimmed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZallaNia.UI
{
    internal static class InputDialog
    {
        public static string Prompt(string prompt, string title, string defaultValue = "")
        {
            // The using block disposes the form and its child controls once the method returns, so
            // the text box is read inside it.
            using (Form form = new Form())
            {
                form.Text = title;
                form.StartPosition = FormStartPosition.CenterParent;
                form.Size = new Size(460, 180);
                form.Font = UiStyle.BodyFont;
                Label label = new Label
                {
                    Text = prompt,
                    Left = 16,
                    Top = 16,
                    Width = 400
                };
                TextBox textBox = new TextBox
                {
                    Left = 16,
                    Top = 46,
                    Width = 410,
                    Text = defaultValue ?? string.Empty
                };
                Button okButton = UiStyle.CreatePrimaryButton(a.r.볇());
                okButton.Left = 220;
                okButton.Top = 90;
                okButton.DialogResult = DialogResult.OK;
                Button cancelButton = UiStyle.CreateSecondaryButton(a.r.볐());
                cancelButton.Left = 90;
                cancelButton.Top = 90;
                cancelButton.DialogResult = DialogResult.Cancel;
                form.Controls.Add(label);
                form.Controls.Add(textBox);
                form.Controls.Add(okButton);
                form.Controls.Add(cancelButton);
                // These let Enter act as OK and Escape as Cancel, and each button's DialogResult
                // closes the dialog with that result.
                form.AcceptButton = okButton;
                form.CancelButton = cancelButton;
                // Cancel and the window close button both give a result other than OK. For
                // example, a default of " x " comes back as " x " on cancel but as "x" on OK,
                // because only the OK path trims.
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return defaultValue ?? string.Empty;
                }

                return textBox.Text.Trim();
            }
        }
    }
}
