using System;
using System.Windows.Forms;

namespace RALLAZO.Infrastructures {
    /// <summary>
    /// Simple disposable object to display wait cursor and to restore normal one
    /// when finished.
    /// </summary>
    /// <example>
    /// <code>
    /// using (new WaitCursor()) {
    ///     // display wait cursor...
    /// }
    /// // restore normal cursor
    /// </code>
    /// </example>
    /// <seealso cref="System.IDisposable"/>
    public class WaitCursor : System.IDisposable {
        /// <summary>
        /// Holds the cursor that was current at construction, so Dispose can put it back.
        /// </summary>
        private Cursor m_oldCursor = null;

        /// <summary>
        /// This methods is required by the IDispose interface.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            // Only explicit disposal restores the cursor. The finalizer path has no object to
            // touch here.
            if (!disposing) {
                return;
            }

            // The saved cursor is cleared after use, so a second Dispose falls through to the
            // default cursor.
            if (m_oldCursor != null) {
                Cursor.Current = m_oldCursor;
                m_oldCursor = null;
            } else {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public WaitCursor() {
            // Capture the cursor before replacing it; swapping these two lines would save the wait
            // cursor itself.
            this.m_oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
        }

        #region IDisposable Members
        /// <summary>
        /// This methods is required by the interface.
        /// </summary>
        public void Dispose() {
            this.Dispose(true);
        }
        #endregion
    }
}
