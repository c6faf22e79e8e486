/*
 * Holds the add-in application instance for global access; the setter accepts one assignment and
 * throws NotSupportedException on any later one, even of the same object.
 */
namespace TfsOutlookAddin {
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed class Globals {
        private static ThisApplication _ThisApplication;

        internal static ThisApplication ThisApplication {
            get {
                return _ThisApplication;
            }
            set {
                if ((_ThisApplication == null)) {
                    _ThisApplication = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }
    }
}
