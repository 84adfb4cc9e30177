/*
 * Shared palette, the two fonts and the factories that forms use to build buttons and panels. The
 * fonts are static readonly fields, so every control given one of them uses the same Font object
 * for the life of the process.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZallaNia.UI
{
    /// <summary>
    /// Shared colours, fonts and control factories, so every form has the same look.
    /// </summary>
    internal static class UiStyle
    {
        public static readonly Color PanelBlue = Color.FromArgb(226, 236, 247);
        public static readonly Color SurfaceWhite = Color.White;
        public static readonly Color PrimaryBlue = Color.FromArgb(24, 78, 145);
        public static readonly Font BodyFont = new Font(Strings.FontFamily, 10f);
        public static readonly Font HeaderFont = new Font(Strings.FontFamily, 11f, FontStyle.Bold);

        /// <summary>
        /// Starts from a secondary button and only swaps its colours, so both kinds share size,
        /// margin, flat style and font; any change to CreateSecondaryButton changes primary buttons
        /// too.
        /// </summary>
        public static Button CreatePrimaryButton(string text)
        {
            var button = CreateSecondaryButton(text);
            button.BackColor = PrimaryBlue;
            button.ForeColor = Color.White;
            return button;
        }

        public static Button CreateSecondaryButton(string text)
        {
            // AutoSize stays off, so every button made here is 120 by 40 pixels whatever its text.
            return new Button
            {
                Text = text,
                Width = 120,
                Height = 40,
                Margin = new Padding(4),
                FlatStyle = FlatStyle.Flat,
                BackColor = SurfaceWhite,
                ForeColor = PrimaryBlue,
                Font = HeaderFont
            };
        }

        /// <summary>
        /// A white card; callers set its docking or size.
        /// </summary>
        public static Panel CreatePanel()
        {
            // Padding keeps the card's content 8 pixels in from its edge, and the margin spaces it
            // from its neighbours when it sits in a layout panel that honours margins.
            return new Panel
            {
                BackColor = SurfaceWhite,
                Padding = new Padding(8),
                Margin = new Padding(6)
            };
        }
    }
}
