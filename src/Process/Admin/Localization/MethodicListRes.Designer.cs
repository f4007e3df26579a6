namespace Rotor.Process.Admin.Localization {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class MethodicListRes {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal MethodicListRes() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Rotor.Process.Admin.Localization.MethodicListRes", typeof(MethodicListRes).Assembly);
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

        public static string AnalisysTemplateNotFoundFormatMessage {
            get {
                return ResourceManager.GetString("AnalisysTemplateNotFoundFormatMessage", resourceCulture);
            }
        }

        public static string AskForConfirmDeleteMethodic {
            get {
                return ResourceManager.GetString("AskForConfirmDeleteMethodic", resourceCulture);
            }
        }

        public static string AskForRecalculateTaskMethodicsAfterMethodicChangedMessage {
            get {
                return ResourceManager.GetString("AskForRecalculateTaskMethodicsAfterMethodicChangedMessage", resourceCulture);
            }
        }

        public static string AskForSecondConfirmDeleteMethodic {
            get {
                return ResourceManager.GetString("AskForSecondConfirmDeleteMethodic", resourceCulture);
            }
        }

        public static string ChangingDefaultPrintTemplate {
            get {
                return ResourceManager.GetString("ChangingDefaultPrintTemplate", resourceCulture);
            }
        }

        public static string ConnectinError {
            get {
                return ResourceManager.GetString("ConnectinError", resourceCulture);
            }
        }

        public static string ConnectingErrorMessage {
            get {
                return ResourceManager.GetString("ConnectingErrorMessage", resourceCulture);
            }
        }

        public static string ConnectingMessage {
            get {
                return ResourceManager.GetString("ConnectingMessage", resourceCulture);
            }
        }

        public static string DeviceModelNotFoundFormatMessage {
            get {
                return ResourceManager.GetString("DeviceModelNotFoundFormatMessage", resourceCulture);
            }
        }

        public static string ErrorMethodicImportMessage {
            get {
                return ResourceManager.GetString("ErrorMethodicImportMessage", resourceCulture);
            }
        }

        public static string ImportCompleteMessage {
            get {
                return ResourceManager.GetString("ImportCompleteMessage", resourceCulture);
            }
        }

        public static string InvalidFileStructureErrorMessage {
            get {
                return ResourceManager.GetString("InvalidFileStructureErrorMessage", resourceCulture);
            }
        }

        public static string MethodicCmptGroupNotFoundFormatMessage {
            get {
                return ResourceManager.GetString("MethodicCmptGroupNotFoundFormatMessage", resourceCulture);
            }
        }

        public static string MethodicFilesFilterText {
            get {
                return ResourceManager.GetString("MethodicFilesFilterText", resourceCulture);
            }
        }

        public static string MethodicsWord {
            get {
                return ResourceManager.GetString("MethodicsWord", resourceCulture);
            }
        }

        public static string NoActiveMethodicsMessage {
            get {
                return ResourceManager.GetString("NoActiveMethodicsMessage", resourceCulture);
            }
        }

        public static string NoMethodicsToActivate {
            get {
                return ResourceManager.GetString("NoMethodicsToActivate", resourceCulture);
            }
        }

        public static string NothingToUpdateMessage {
            get {
                return ResourceManager.GetString("NothingToUpdateMessage", resourceCulture);
            }
        }

        public static string PackagaDataDownloadDescription {
            get {
                return ResourceManager.GetString("PackagaDataDownloadDescription", resourceCulture);
            }
        }

        public static string PackageDataAnalyzeDescription {
            get {
                return ResourceManager.GetString("PackageDataAnalyzeDescription", resourceCulture);
            }
        }

        public static string PrintTemplateFilesFilterText {
            get {
                return ResourceManager.GetString("PrintTemplateFilesFilterText", resourceCulture);
            }
        }

        public static string ReagentCannotBeDeleted {
            get {
                return ResourceManager.GetString("ReagentCannotBeDeleted", resourceCulture);
            }
        }

        public static string SomeMethodicsNotActivatedMessage {
            get {
                return ResourceManager.GetString("SomeMethodicsNotActivatedMessage", resourceCulture);
            }
        }

        public static string SomeMethodicsNotDeactivatedMessage {
            get {
                return ResourceManager.GetString("SomeMethodicsNotDeactivatedMessage", resourceCulture);
            }
        }
    }
}
