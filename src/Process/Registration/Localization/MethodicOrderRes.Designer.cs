namespace Rotor.Process.Registration.Localization {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class MethodicOrderRes {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal MethodicOrderRes() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Rotor.Process.Registration.Localization.MethodicOrderRes", typeof(MethodicOrderRes).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string AbortMethodicSelectionText {
            get {
                return ResourceManager.GetString("AbortMethodicSelectionText", resourceCulture);
            }
        }

        public static string BiomaterialNotMatchMessage {
            get {
                return ResourceManager.GetString("BiomaterialNotMatchMessage", resourceCulture);
            }
        }

        public static string BiomaterialSelection {
            get {
                return ResourceManager.GetString("BiomaterialSelection", resourceCulture);
            }
        }

        public static string DuplicateMethodicMessage {
            get {
                return ResourceManager.GetString("DuplicateMethodicMessage", resourceCulture);
            }
        }

        public static string MethodicsWord {
            get {
                return ResourceManager.GetString("MethodicsWord", resourceCulture);
            }
        }

        public static string SelectAnotherBiomaterial {
            get {
                return ResourceManager.GetString("SelectAnotherBiomaterial", resourceCulture);
            }
        }

        public static string SelectBiomaterial {
            get {
                return ResourceManager.GetString("SelectBiomaterial", resourceCulture);
            }
        }
    }
}
