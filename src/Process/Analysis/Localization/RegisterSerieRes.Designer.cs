namespace Rotor.Process.Analysis.Localization {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class RegisterSerieRes {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal RegisterSerieRes() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Rotor.Process.Analysis.Localization.RegisterSerieRes", typeof(RegisterSerieRes).Assembly);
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

        public static string AskForRecalculateTaskMethodicsAfterReagentSerieSavedMessage {
            get {
                return ResourceManager.GetString("AskForRecalculateTaskMethodicsAfterReagentSerieSavedMessage", resourceCulture);
            }
        }

        public static string ExpirationDate {
            get {
                return ResourceManager.GetString("ExpirationDate", resourceCulture);
            }
        }

        public static string InvalidMethodicErrorMessage {
            get {
                return ResourceManager.GetString("InvalidMethodicErrorMessage", resourceCulture);
            }
        }

        public static string MethodicText {
            get {
                return ResourceManager.GetString("MethodicText", resourceCulture);
            }
        }

        public static string NotEnoughDataErrorMessage {
            get {
                return ResourceManager.GetString("NotEnoughDataErrorMessage", resourceCulture);
            }
        }

        public static string Parameter {
            get {
                return ResourceManager.GetString("Parameter", resourceCulture);
            }
        }

        public static string ReagentSerieText {
            get {
                return ResourceManager.GetString("ReagentSerieText", resourceCulture);
            }
        }

        public static string Serie {
            get {
                return ResourceManager.GetString("Serie", resourceCulture);
            }
        }

        public static string SerieExistErrorMessage {
            get {
                return ResourceManager.GetString("SerieExistErrorMessage", resourceCulture);
            }
        }

        public static string SerieRegistration {
            get {
                return ResourceManager.GetString("SerieRegistration", resourceCulture);
            }
        }

        public static string Value {
            get {
                return ResourceManager.GetString("Value", resourceCulture);
            }
        }
    }
}
