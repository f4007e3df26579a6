namespace Rotor.Process.Registration.Localization {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class AddSamplesFromCtrlVRes {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal AddSamplesFromCtrlVRes() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Rotor.Process.Registration.Localization.AddSamplesFromCtrlVRes", typeof(AddSamplesFromCtrlVRes).Assembly);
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

        public static string ImportSamples {
            get {
                return ResourceManager.GetString("ImportSamples", resourceCulture);
            }
        }

        public static string IncorrectSampleDataExchangeBuffer {
            get {
                return ResourceManager.GetString("IncorrectSampleDataExchangeBuffer", resourceCulture);
            }
        }

        public static string IncorrectSampleDataFile {
            get {
                return ResourceManager.GetString("IncorrectSampleDataFile", resourceCulture);
            }
        }

        public static string SampleExistsContinue {
            get {
                return ResourceManager.GetString("SampleExistsContinue", resourceCulture);
            }
        }

        public static string SaveSamplesBeforeAction {
            get {
                return ResourceManager.GetString("SaveSamplesBeforeAction", resourceCulture);
            }
        }
    }
}
