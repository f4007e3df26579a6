using System.Text;
using System.Globalization;
using System.Resources;
using Rotor.Helpers;
using Rotor.Properties;
using Utilities;

namespace Rotor.Process.Registration.Localization
{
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
    internal class SampleListRes {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal SampleListRes() {
        }

        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Rotor.Process.Registration.Localization.SampleListRes", typeof(SampleListRes).Assembly);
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
        ///   Looks up a localized string similar to Прервать регистрацию без выбора методик (для выбранных будет произведена регистрация, если они уже были выбраны для загруженных из ЛИС проб)?.
        /// </summary>
        internal static string AbortMethodicSelectionText {
            get {
                return ResourceManager.GetString("AbortMethodicSelectionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Биоматериал.
        /// </summary>
        internal static string Biomaterial {
            get {
                return ResourceManager.GetString("Biomaterial", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Вы действительно хотите удалить все образцы?.
        /// </summary>
        internal static string ConfirmDeleteSampleMessage {
            get {
                return ResourceManager.GetString("ConfirmDeleteSampleMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Вы действительно хотите удалить все выполняющиеся или ожидающие задачи?.
        /// </summary>
        internal static string ConfirmDeleteSampleOrder {
            get {
                return ResourceManager.GetString("ConfirmDeleteSampleOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Удалить задачу.
        /// </summary>
        internal static string DeleteOrder {
            get {
                return ResourceManager.GetString("DeleteOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Удалить.
        /// </summary>
        internal static string DeleteSampleText {
            get {
                return ResourceManager.GetString("DeleteSampleText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Данные о больном.
        /// </summary>
        internal static string EditPatientBtnToolTip {
            get {
                return ResourceManager.GetString("EditPatientBtnToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Редактировать.
        /// </summary>
        internal static string EditSampleText {
            get {
                return ResourceManager.GetString("EditSampleText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Введите № пробирки.
        /// </summary>
        internal static string EnterSampleIdentifierMessage {
            get {
                return ResourceManager.GetString("EnterSampleIdentifierMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Экспорт проб.
        /// </summary>
        internal static string ExportSamples {
            get {
                return ResourceManager.GetString("ExportSamples", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Методика.
        /// </summary>
        internal static string FilterByMethodic {
            get {
                return ResourceManager.GetString("FilterByMethodic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Номер образца.
        /// </summary>
        internal static string FilterByNumberText {
            get {
                return ResourceManager.GetString("FilterByNumberText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Префикс.
        /// </summary>
        internal static string FilterByPrefixText {
            get {
                return ResourceManager.GetString("FilterByPrefixText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Суффикс.
        /// </summary>
        internal static string FilterBySuffixText {
            get {
                return ResourceManager.GetString("FilterBySuffixText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Загрузить все пробирки из ЛИС.
        /// </summary>
        internal static string ImportAllFromLISToolTip {
            get {
                return ResourceManager.GetString("ImportAllFromLISToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Загрузить пробирки по фильтру из ЛИС.
        /// </summary>
        internal static string ImportFromLISToolTip {
            get {
                return ResourceManager.GetString("ImportFromLISToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Импорт проб.
        /// </summary>
        internal static string ImportSamples {
            get {
                return ResourceManager.GetString("ImportSamples", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Методики.
        /// </summary>
        internal static string Methodic {
            get {
                return ResourceManager.GetString("Methodic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Невозможно удалить методику. Методика используется в реактиве.
        /// </summary>
        internal static string MethodicDeleteError {
            get {
                return ResourceManager.GetString("MethodicDeleteError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Информация о методике:.
        /// </summary>
        internal static string MethodicStatusText {
            get {
                return ResourceManager.GetString("MethodicStatusText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Порядок.
        /// </summary>
        internal static string OrderMethodics {
            get {
                return ResourceManager.GetString("OrderMethodics", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Больной.
        /// </summary>
        internal static string PatientWord {
            get {
                return ResourceManager.GetString("PatientWord", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Печать матрицы проб.
        /// </summary>
        internal static string PrintSampleMatrix {
            get {
                return ResourceManager.GetString("PrintSampleMatrix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Регистрировать.
        /// </summary>
        internal static string RegisterSampleText {
            get {
                return ResourceManager.GetString("RegisterSampleText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Дата регистрации.
        /// </summary>
        internal static string RegistrationDateText {
            get {
                return ResourceManager.GetString("RegistrationDateText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Невозможно удалить образец. Образец используется в задаче №{0}.
        /// </summary>
        internal static string SampleDeleteError {
            get {
                return ResourceManager.GetString("SampleDeleteError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Номер пробирки.
        /// </summary>
        internal static string SampleIdText {
            get {
                return ResourceManager.GetString("SampleIdText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Невозможно удалить образец. Образец участвует в новой задаче.
        /// </summary>
        internal static string SampleIsUsedInNewTask {
            get {
                return ResourceManager.GetString("SampleIsUsedInNewTask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Невозможно удалить образец. Образец участвует в выполняющейся задаче.
        /// </summary>
        internal static string SampleIsUsedInTask {
            get {
                return ResourceManager.GetString("SampleIsUsedInTask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Редактировать методики.
        /// </summary>
        internal static string SampleMethodicsEditText {
            get {
                return ResourceManager.GetString("SampleMethodicsEditText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Невозможно удалить образец.
        /// </summary>
        internal static string SampleNotDeleted {
            get {
                return ResourceManager.GetString("SampleNotDeleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Образцы.
        /// </summary>
        internal static string SamplesText {
            get {
                return ResourceManager.GetString("SamplesText", resourceCulture);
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
        ///   Looks up a localized string similar to Состояние.
        /// </summary>
        internal static string StatusWord {
            get {
                return ResourceManager.GetString("StatusWord", resourceCulture);
            }
        }
    }
}
