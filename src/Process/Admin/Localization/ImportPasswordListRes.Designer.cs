namespace Rotor.Process.Admin.Localization {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ImportPasswordListRes {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal ImportPasswordListRes() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Rotor.Process.Admin.Localization.ImportPasswordListRes", typeof(ImportPasswordListRes).Assembly);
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

        public static string Codes {
            get {
                return ResourceManager.GetString("Codes", resourceCulture);
            }
        }

        public static string Comments {
            get {
                return ResourceManager.GetString("Comments", resourceCulture);
            }
        }

        public static string DontForgetToImportMethodicsMessage {
            get {
                return ResourceManager.GetString("DontForgetToImportMethodicsMessage", resourceCulture);
            }
        }
    }
}
