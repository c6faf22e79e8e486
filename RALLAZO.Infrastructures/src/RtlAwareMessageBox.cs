using System.Globalization;
using System.Windows.Forms;

namespace RALLAZO.Infrastructures {
    /// <summary>
    /// Shows message boxes that read right to left when the UI culture is a right-to-left one.
    /// </summary>
    public static class RtlAwareMessageBox {
        #region public
        /// <summary>
        /// Shows a message box with the specified text.
        /// </summary>
        /// <param name="text">Text to display.</param>
        /// <returns>The button the user pressed.</returns>
        public static DialogResult Show(string text) {
            return Show(null, text, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.None);
        }

        /// <summary>
        /// Shows a message box with the specified text in front of the owner window.
        /// </summary>
        /// <param name="owner">Owner window, or null.</param>
        /// <param name="text">Text to display.</param>
        /// <returns>The button the user pressed.</returns>
        public static DialogResult Show(IWin32Window owner, string text) {
            return Show(owner, text, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.None);
        }

        /// <summary>
        /// Shows a message box with the specified text and caption in front of the owner window.
        /// </summary>
        /// <param name="owner">Owner window, or null.</param>
        /// <param name="text">Text to display.</param>
        /// <param name="caption">Title bar text.</param>
        /// <returns>The button the user pressed.</returns>
        public static DialogResult Show(IWin32Window owner, string text, string caption) {
            return Show(owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.None);
        }

        /// <summary>
        /// Shows a message box with the specified text, caption, buttons and icon in front of the
        /// owner window.
        /// </summary>
        /// <param name="owner">Owner window, or null.</param>
        /// <param name="text">Text to display.</param>
        /// <param name="caption">Title bar text.</param>
        /// <param name="buttons">Buttons to display.</param>
        /// <param name="icon">Icon to display.</param>
        /// <returns>The button the user pressed.</returns>
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) {
            MessageBoxOptions options = 0;
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft) {
                options = MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign;
            }
            return MessageBox.Show(owner, text, caption, buttons, icon, MessageBoxDefaultButton.Button1, options);
        }
        #endregion
    }
}
