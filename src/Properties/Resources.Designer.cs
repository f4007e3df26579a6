namespace Rotor.Properties
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0"), System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources
    {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;
        internal Resources()
        {
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("Rotor.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
        public static string ActiveTasks
        {
            get
            {
                return ResourceManager.GetString("ActiveTasks", resourceCulture);
            }
        }
        public static string ASTMERROR_InvalidDeviceTaskOrderRecord
        {
            get
            {
                return ResourceManager.GetString("ASTMERROR_InvalidDeviceTaskOrderRecord", resourceCulture);
            }
        }
        public static string ASTMERROR_InvalidDeviceTaskOrderRecord_MethodicIsNotFound
        {
            get
            {
                return ResourceManager.GetString("ASTMERROR_InvalidDeviceTaskOrderRecord_MethodicIsNotFound", resourceCulture);
            }
        }
        public static string ASTMERROR_InvalidDeviceTaskOrderRecord_SerieIsNotFound
        {
            get
            {
                return ResourceManager.GetString("ASTMERROR_InvalidDeviceTaskOrderRecord_SerieIsNotFound", resourceCulture);
            }
        }
        public static string CannotRunMoreTaskOnDeviceMessage
        {
            get
            {
                return ResourceManager.GetString("CannotRunMoreTaskOnDeviceMessage", resourceCulture);
            }
        }
        public static string ConfirmCancelMessage
        {
            get
            {
                return ResourceManager.GetString("ConfirmCancelMessage", resourceCulture);
            }
        }
        public static string ConfirmExitMessage
        {
            get
            {
                return ResourceManager.GetString("ConfirmExitMessage", resourceCulture);
            }
        }
        public static string ControlSumError
        {
            get
            {
                return ResourceManager.GetString("ControlSumError", resourceCulture);
            }
        }
        public static string CreateNewTaskText
        {
            get
            {
                return ResourceManager.GetString("CreateNewTaskText", resourceCulture);
            }
        }
        public static string DoneDeviceTasksText
        {
            get
            {
                return ResourceManager.GetString("DoneDeviceTasksText", resourceCulture);
            }
        }
        public static string DriversInitialization
        {
            get
            {
                return ResourceManager.GetString("DriversInitialization", resourceCulture);
            }
        }
        public static string DuplicateBarcodeErrorMesage
        {
            get
            {
                return ResourceManager.GetString("DuplicateBarcodeErrorMesage", resourceCulture);
            }
        }
        public static string E_AstmLogRecordType_Error
        {
            get
            {
                return ResourceManager.GetString("E_AstmLogRecordType_Error", resourceCulture);
            }
        }
        public static string E_AstmLogRecordType_Info
        {
            get
            {
                return ResourceManager.GetString("E_AstmLogRecordType_Info", resourceCulture);
            }
        }
        public static string E_AstmLogRecordType_UnknownError
        {
            get
            {
                return ResourceManager.GetString("E_AstmLogRecordType_UnknownError", resourceCulture);
            }
        }
        public static string E_AstmLogRecordType_Warning
        {
            get
            {
                return ResourceManager.GetString("E_AstmLogRecordType_Warning", resourceCulture);
            }
        }
        public static string ExitWord
        {
            get
            {
                return ResourceManager.GetString("ExitWord", resourceCulture);
            }
        }
        public static string FailToInitializeDriver
        {
            get
            {
                return ResourceManager.GetString("FailToInitializeDriver", resourceCulture);
            }
        }
        public static string InitError
        {
            get
            {
                return ResourceManager.GetString("InitError", resourceCulture);
            }
        }
        public static string KeyNotFoundErrorMessage
        {
            get
            {
                return ResourceManager.GetString("KeyNotFoundErrorMessage", resourceCulture);
            }
        }
        public static string NotActiveMethodics
        {
            get
            {
                return ResourceManager.GetString("NotActiveMethodics", resourceCulture);
            }
        }
        public static string QuickStartText
        {
            get
            {
                return ResourceManager.GetString("QuickStartText", resourceCulture);
            }
        }
        public static string RebootMessage
        {
            get
            {
                return ResourceManager.GetString("RebootMessage", resourceCulture);
            }
        }
        public static string ResultListText
        {
            get
            {
                return ResourceManager.GetString("ResultListText", resourceCulture);
            }
        }
        public static string SampleListText
        {
            get
            {
                return ResourceManager.GetString("SampleListText", resourceCulture);
            }
        }
        public static string SelectLanguageEditText
        {
            get
            {
                return ResourceManager.GetString("SelectLanguageEditText", resourceCulture);
            }
        }
        public static string StringError
        {
            get
            {
                return ResourceManager.GetString("StringError", resourceCulture);
            }
        }
        public static string TaskAlreadyRunnnedMessage
        {
            get
            {
                return ResourceManager.GetString("TaskAlreadyRunnnedMessage", resourceCulture);
            }
        }
        public static string TaskRunEndMailBody
        {
            get
            {
                return ResourceManager.GetString("TaskRunEndMailBody", resourceCulture);
            }
        }
        public static string TaskRunEndMailSubject
        {
            get
            {
                return ResourceManager.GetString("TaskRunEndMailSubject", resourceCulture);
            }
        }
        public static string TaskRunErrorMailBody
        {
            get
            {
                return ResourceManager.GetString("TaskRunErrorMailBody", resourceCulture);
            }
        }
        public static string TaskRunErrorMailSubject
        {
            get
            {
                return ResourceManager.GetString("TaskRunErrorMailSubject", resourceCulture);
            }
        }
        public static string ToStartText
        {
            get
            {
                return ResourceManager.GetString("ToStartText", resourceCulture);
            }
        }
        public static string UpdateFailMessage
        {
            get
            {
                return ResourceManager.GetString("UpdateFailMessage", resourceCulture);
            }
        }
        public static string VersionText
        {
            get
            {
                return ResourceManager.GetString("VersionText", resourceCulture);
            }
        }
        public static string WelcomeText
        {
            get
            {
                return ResourceManager.GetString("WelcomeText", resourceCulture);
            }
        }
    }
}
