namespace Rotor.Process.Admin.DataBaseArchiver {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и перезапустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class DataBaseArchiverRes {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal DataBaseArchiverRes() {
        }
        
        /// <summary>
        ///   Возврат кэшированного экземпляра ResourceManager, используемого этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Rotor.Process.Admin.DataBaseArchiver.DataBaseArchiverRes", typeof(DataBaseArchiverRes).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Список методик калибровщиков.
        /// </summary>
        internal static string CalibrationMethodicsDialogTitle {
            get {
                return ResourceManager.GetString("CalibrationMethodicsDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Текущая задача содержит методику калибровщиков. Результаты серии, содержащей результаты калибровки будут утеряны
        ///без возможности восстановления.
        ///Вы действительно хотите переместить данную задачу в архив?.
        /// </summary>
        internal static string ConfirmArchiveTaskWithCalibrationMethodicMessage {
            get {
                return ResourceManager.GetString("ConfirmArchiveTaskWithCalibrationMethodicMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Архивация базы данных.
        /// </summary>
        internal static string DataBaseArchiveMessage {
            get {
                return ResourceManager.GetString("DataBaseArchiveMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дата запуска.
        /// </summary>
        internal static string LaunchDateColumnHeader {
            get {
                return ResourceManager.GetString("LaunchDateColumnHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Методика.
        /// </summary>
        internal static string MethodicNameColumnHeader {
            get {
                return ResourceManager.GetString("MethodicNameColumnHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Серия.
        /// </summary>
        internal static string SerieNameColumnHeader {
            get {
                return ResourceManager.GetString("SerieNameColumnHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Статус.
        /// </summary>
        internal static string SerieStatusColumnHeader {
            get {
                return ResourceManager.GetString("SerieStatusColumnHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на №.
        /// </summary>
        internal static string TaskNumColumnHeader {
            get {
                return ResourceManager.GetString("TaskNumColumnHeader", resourceCulture);
            }
        }
    }
}
