namespace Rotor.Process.Registration.Localization {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class SamplesImportRes {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal SamplesImportRes() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Rotor.Process.Registration.Localization.SamplesImportRes", typeof(SamplesImportRes).Assembly);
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

        public static string BiomaterialNameFileHeader {
            get {
                return ResourceManager.GetString("BiomaterialNameFileHeader", resourceCulture);
            }
        }

        public static string FileIsBusyMessage {
            get {
                return ResourceManager.GetString("FileIsBusyMessage", resourceCulture);
            }
        }

        public static string ImportErrorMessage {
            get {
                return ResourceManager.GetString("ImportErrorMessage", resourceCulture);
            }
        }

        public static string MethodicsFileHeader {
            get {
                return ResourceManager.GetString("MethodicsFileHeader", resourceCulture);
            }
        }

        public static string PatientAdditionalInfoFileHeader {
            get {
                return ResourceManager.GetString("PatientAdditionalInfoFileHeader", resourceCulture);
            }
        }

        public static string PatientExternalIdFileHeader {
            get {
                return ResourceManager.GetString("PatientExternalIdFileHeader", resourceCulture);
            }
        }

        public static string PatientIdFileHeader {
            get {
                return ResourceManager.GetString("PatientIdFileHeader", resourceCulture);
            }
        }

        public static string PatientInfoFileHeader {
            get {
                return ResourceManager.GetString("PatientInfoFileHeader", resourceCulture);
            }
        }

        public static string SampleNumberFileHeader {
            get {
                return ResourceManager.GetString("SampleNumberFileHeader", resourceCulture);
            }
        }

        public static string SamplePrefixFileHeader {
            get {
                return ResourceManager.GetString("SamplePrefixFileHeader", resourceCulture);
            }
        }

        public static string SampleRegistrationDateFileHeader {
            get {
                return ResourceManager.GetString("SampleRegistrationDateFileHeader", resourceCulture);
            }
        }

        public static string SampleSuffixFileHeader {
            get {
                return ResourceManager.GetString("SampleSuffixFileHeader", resourceCulture);
            }
        }

        public static string SamplingDateFileHeader {
            get {
                return ResourceManager.GetString("SamplingDateFileHeader", resourceCulture);
            }
        }
    }
}
