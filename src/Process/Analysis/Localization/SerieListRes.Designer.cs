namespace Rotor.Process.Analysis.Localization {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class SerieListRes {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal SerieListRes() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Rotor.Process.Analysis.Localization.SerieListRes", typeof(SerieListRes).Assembly);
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

        public static string CannotDeleteSerieBecauseMessage {
            get {
                return ResourceManager.GetString("CannotDeleteSerieBecauseMessage", resourceCulture);
            }
        }

        public static string ConfirmDeleteSerieMessage {
            get {
                return ResourceManager.GetString("ConfirmDeleteSerieMessage", resourceCulture);
            }
        }

        public static string SerieList {
            get {
                return ResourceManager.GetString("SerieList", resourceCulture);
            }
        }
    }
}
