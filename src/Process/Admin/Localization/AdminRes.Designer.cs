namespace Rotor.Process.Admin.Localization {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class AdminRes {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal AdminRes() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Rotor.Process.Admin.Localization.AdminRes", typeof(AdminRes).Assembly);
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

        public static string ConfirmDeleteDeviceMessage {
            get {
                return ResourceManager.GetString("ConfirmDeleteDeviceMessage", resourceCulture);
            }
        }

        public static string ConfirmDeleteUserMessage {
            get {
                return ResourceManager.GetString("ConfirmDeleteUserMessage", resourceCulture);
            }
        }

        public static string DeviceEditText {
            get {
                return ResourceManager.GetString("DeviceEditText", resourceCulture);
            }
        }

        public static string DeviceIsUsedMessage {
            get {
                return ResourceManager.GetString("DeviceIsUsedMessage", resourceCulture);
            }
        }

        public static string EmptyLoginMessage {
            get {
                return ResourceManager.GetString("EmptyLoginMessage", resourceCulture);
            }
        }

        public static string InvalidSettingValueMessage {
            get {
                return ResourceManager.GetString("InvalidSettingValueMessage", resourceCulture);
            }
        }

        public static string LastAdministratorMessage {
            get {
                return ResourceManager.GetString("LastAdministratorMessage", resourceCulture);
            }
        }

        public static string LoginExistsMessage {
            get {
                return ResourceManager.GetString("LoginExistsMessage", resourceCulture);
            }
        }

        public static string ResultCheckedAction {
            get {
                return ResourceManager.GetString("ResultCheckedAction", resourceCulture);
            }
        }

        public static string SampleChangedAction {
            get {
                return ResourceManager.GetString("SampleChangedAction", resourceCulture);
            }
        }

        public static string SampleRegisteredAction {
            get {
                return ResourceManager.GetString("SampleRegisteredAction", resourceCulture);
            }
        }

        public static string TaskChangedAction {
            get {
                return ResourceManager.GetString("TaskChangedAction", resourceCulture);
            }
        }

        public static string TaskCreatedAction {
            get {
                return ResourceManager.GetString("TaskCreatedAction", resourceCulture);
            }
        }
    }
}
