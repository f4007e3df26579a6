namespace Rotor.Process.Registration.Localization {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически с помощью такого средства, как ResGen
    // или Visual Studio.
    // Для добавления или удаления члена измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class SampleRegistrationRes {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal SampleRegistrationRes() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Rotor.Process.Registration.Localization.SampleRegistrationRes", typeof(SampleRegistrationRes).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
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
        ///   Looks up a localized string similar to Дополнительная информация.
        /// </summary>
        internal static string AdditionalInfoText {
            get {
                return ResourceManager.GetString("AdditionalInfoText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Биоматериал:.
        /// </summary>
        internal static string Biomaterial {
            get {
                return ResourceManager.GetString("Biomaterial", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Невозможно изменить исследование, для которых выполнены операции.
        /// </summary>
        internal static string BiomaterialChangedError {
            get {
                return ResourceManager.GetString("BiomaterialChangedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Вы изменили биоматериал. Все неисполненные исследования отписываются от образца. Продолжить?.
        /// </summary>
        internal static string BiomaterialChangedQuestion {
            get {
                return ResourceManager.GetString("BiomaterialChangedQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Изменение данных о пробе.
        /// </summary>
        internal static string ChangeSampleDataText {
            get {
                return ResourceManager.GetString("ChangeSampleDataText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Редактирование карточки больного.
        /// </summary>
        internal static string EditPersonText {
            get {
                return ResourceManager.GetString("EditPersonText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Создание карточки исследования.
        /// </summary>
        internal static string EditSampleText {
            get {
                return ResourceManager.GetString("EditSampleText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Пробирка № {0} уже зарегистрирована. Выполнить редактирование?.
        /// </summary>
        internal static string PatientEditText {
            get {
                return ResourceManager.GetString("PatientEditText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Новая регистрация образца.
        /// </summary>
        internal static string RegisterNewSampleText {
            get {
                return ResourceManager.GetString("RegisterNewSampleText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Карточка больного:.
        /// </summary>
        internal static string RegisterPersonText {
            get {
                return ResourceManager.GetString("RegisterPersonText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Дата и время регистрации пробирки.
        /// </summary>
        internal static string RegistrationDateText {
            get {
                return ResourceManager.GetString("RegistrationDateText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Исследование с таким префиксом и номером уже существует. Выполнить редактирование?.
        /// </summary>
        internal static string SampleAlreadyExistsWarning {
            get {
                return ResourceManager.GetString("SampleAlreadyExistsWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Префикс\№\Суффикс\категория\cito:.
        /// </summary>
        internal static string SampleIdText {
            get {
                return ResourceManager.GetString("SampleIdText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Дата и время забора.
        /// </summary>
        internal static string SamplingDate {
            get {
                return ResourceManager.GetString("SamplingDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Направитель:.
        /// </summary>
        internal static string SenderInfo {
            get {
                return ResourceManager.GetString("SenderInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Учреждение:.
        /// </summary>
        internal static string SenderOrganization {
            get {
                return ResourceManager.GetString("SenderOrganization", resourceCulture);
            }
        }
    }
}
