namespace RALLAZO.TfsInfrastructures {
    /// <summary>
    /// Resource accessor class; each string property looks up its key in the embedded resource set
    /// at call time, so renaming a key in the resource file breaks the matching property silently
    /// with a null.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal class TfsInfrastructures {
        
        /// <summary>
        /// Created lazily on first use; stays null until ResourceManager is read.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null means lookups use the current UI culture of the calling thread.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal TfsInfrastructures() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Unsynchronized check: two threads may each build a manager, but both are
                // equivalent, so the last assignment wins harmlessly.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must match the namespace plus resource file name, or every
                    // GetString call fails to find its key.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RALLAZO.TfsInfrastructures.TfsInfrastructures", typeof(TfsInfrastructures).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            // Setting this affects every later lookup through this class, for all callers, since
            // the field is static.
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ErrorArgumentCannotBeNullOrEmpty {
            get {
                // Returns null when the key is absent from the resource set.
                return ResourceManager.GetString("ErrorArgumentCannotBeNullOrEmpty", resourceCulture);
            }
        }
        
        internal static string ErrorSharepointConnection {
            get {
                return ResourceManager.GetString("ErrorSharepointConnection", resourceCulture);
            }
        }
        
        internal static string ErrorTeamProjectCannotBeFound {
            get {
                return ResourceManager.GetString("ErrorTeamProjectCannotBeFound", resourceCulture);
            }
        }
        
        internal static string ErrorUnknownLinkType {
            get {
                return ResourceManager.GetString("ErrorUnknownLinkType", resourceCulture);
            }
        }
        
        internal static string ErrorWorkItemCannotBeSaved {
            get {
                return ResourceManager.GetString("ErrorWorkItemCannotBeSaved", resourceCulture);
            }
        }
        
        internal static string ManualTestTextTemplate {
            get {
                return ResourceManager.GetString("ManualTestTextTemplate", resourceCulture);
            }
        }
        
        internal static string MessageProcessedWorkItem {
            get {
                return ResourceManager.GetString("MessageProcessedWorkItem", resourceCulture);
            }
        }
        
        internal static string TextGetStatus {
            get {
                return ResourceManager.GetString("TextGetStatus", resourceCulture);
            }
        }
        
        internal static string TextGetStatusNoAction {
            get {
                return ResourceManager.GetString("TextGetStatusNoAction", resourceCulture);
            }
        }
    }
}
