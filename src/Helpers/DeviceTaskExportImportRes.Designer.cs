namespace Rotor.Helpers {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс был автоматически создан классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class DeviceTaskExportImportRes {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal DeviceTaskExportImportRes() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Rotor.Helpers.DeviceTaskExportImportRes", typeof(DeviceTaskExportImportRes).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentCulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Для папки с новыми заданиями.
        /// </summary>
        public static string AskFileNameEditBoxText {
            get {
                return ResourceManager.GetString("AskFileNameEditBoxText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Биоматериал.
        /// </summary>
        public static string BiomaterialWord {
            get {
                return ResourceManager.GetString("BiomaterialWord", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Комментарий.
        /// </summary>
        public static string CommentText {
            get {
                return ResourceManager.GetString("CommentText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Архив будет защищен паролем. Без пароля его невозможно будет импортировать в другую программу, рекомендуется к использованию. Установить пароль?.
        /// </summary>
        public static string ConfirmSetArchivePasswordMessage {
            get {
                return ResourceManager.GetString("ConfirmSetArchivePasswordMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Дата исследования.
        /// </summary>
        public static string DateWord {
            get {
                return ResourceManager.GetString("DateWord", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Версия БД пользователей не совпадает с версией БД приложения. Далее функция переноса заданий может работать не корректно. Продолжить?.
        /// </summary>
        public static string DBVersionNotEqualConfirmMessage {
            get {
                return ResourceManager.GetString("DBVersionNotEqualConfirmMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Подробные результаты (общие).
        /// </summary>
        public static string DetailedCommonResultsText {
            get {
                return ResourceManager.GetString("DetailedCommonResultsText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Подробные результаты для каналов смесей.
        /// </summary>
        public static string DetailedResultsForChannelsMixesText {
            get {
                return ResourceManager.GetString("DetailedResultsForChannelsMixesText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Подробные результаты для каналов образцов.
        /// </summary>
        public static string DetailedResultsForChannelsText {
            get {
                return ResourceManager.GetString("DetailedResultsForChannelsText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Подробные результаты для смесей.
        /// </summary>
        public static string DetailedResultsForMixesText {
            get {
                return ResourceManager.GetString("DetailedResultsForMixesText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Подробные результаты для проб.
        /// </summary>
        public static string DetailedSampleResultsText {
            get {
                return ResourceManager.GetString("DetailedSampleResultsText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Модель устройства.
        /// </summary>
        public static string DeviceModelText {
            get {
                return ResourceManager.GetString("DeviceModelText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Файл задания на планшет защищен паролем, без пароля его невозможно будет импортировать в программу, зашифровать файл паролем?.
        /// </summary>
        public static string DeviceTaskFilePasswordedMessageTitle {
            get {
                return ResourceManager.GetString("DeviceTaskFilePasswordedMessageTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Прибор.
        /// </summary>
        public static string DeviceText {
            get {
                return ResourceManager.GetString("DeviceText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Данное задание уже импортированно!
        ///После обработки заданий их можно импортировать только после передачи оператора из бункера в карман!.
        /// </summary>
        public static string DuplicateDeviceTask {
            get {
                return ResourceManager.GetString("DuplicateDeviceTask", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Введите пароль.
        /// </summary>
        public static string EnterPasswordLabelText {
            get {
                return ResourceManager.GetString("EnterPasswordLabelText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на При экспорте заданий произошла ошибка.
        ///{0}.
        /// </summary>
        public static string ErrorExportDeviceTasksMessage {
            get {
                return ResourceManager.GetString("ErrorExportDeviceTasksMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка.
        /// </summary>
        public static string ErrorFlagText {
            get {
                return ResourceManager.GetString("ErrorFlagText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на При импорте заданий на планшет произошла ошибка!
        ///{0}.
        /// </summary>
        public static string ErrorImportDeviceTasksMessage {
            get {
                return ResourceManager.GetString("ErrorImportDeviceTasksMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Здравствуйте!
        ///
        ///В приложении направляются результаты анализа.
        ///
        ///С почтением!.
        /// </summary>
        public static string ExportOnEmailBody {
            get {
                return ResourceManager.GetString("ExportOnEmailBody", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Поле Тема пустое, продолжить?.
        /// </summary>
        public static string ExportOnEmailConfirmMessage {
            get {
                return ResourceManager.GetString("ExportOnEmailConfirmMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Результаты исследования.
        /// </summary>
        public static string ExportOnEmailSubject {
            get {
                return ResourceManager.GetString("ExportOnEmailSubject", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Импорт заданий на планшет завершен!.
        /// </summary>
        public static string ImportCompleteMessage {
            get {
                return ResourceManager.GetString("ImportCompleteMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Уже импортированные задания: {0}..
        /// </summary>
        public static string ImportedBurnedTasks {
            get {
                return ResourceManager.GetString("ImportedBurnedTasks", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Импортированы новые задания: {0}..
        /// </summary>
        public static string ImportedNewTasks {
            get {
                return ResourceManager.GetString("ImportedNewTasks", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Импорт заданий на планшет отменен пользователем!.
        /// </summary>
        public static string ImportWasCanceledByUserMessage {
            get {
                return ResourceManager.GetString("ImportWasCanceledByUserMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Контрольная сумма методики не совпадает с контрольной суммой методики в задании. Далее анализ может работать не корректно. Продолжить?.
        /// </summary>
        public static string MethodicCRCNotEqualConfirmMessage {
            get {
                return ResourceManager.GetString("MethodicCRCNotEqualConfirmMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Методика.
        /// </summary>
        public static string MethodicWord {
            get {
                return ResourceManager.GetString("MethodicWord", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Имя.
        /// </summary>
        public static string NameText {
            get {
                return ResourceManager.GetString("NameText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на В файле заданий не указана модель устройства!.
        /// </summary>
        public static string NotHaveDeviceModelErrorMessage {
            get {
                return ResourceManager.GetString("NotHaveDeviceModelErrorMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на В файле заданий не указана модель устройства, на котором была создана методика, используемая в задании. Невозможно проверить совместимость методики с анализатором {0}. При работе методика может работать не корректно! Продолжить?.
        /// </summary>
        public static string NotHaveMethodicCompatibilityErrorMessage {
            get {
                return ResourceManager.GetString("NotHaveMethodicCompatibilityErrorMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на В файле заданий не версии используемой методики!.
        /// </summary>
        public static string NotHaveMethodicErrorMessage {
            get {
                return ResourceManager.GetString("NotHaveMethodicErrorMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Номер позиции.
        /// </summary>
        public static string PositionNumText {
            get {
                return ResourceManager.GetString("PositionNumText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Смесь.
        /// </summary>
        public static string ReactionMixText {
            get {
                return ResourceManager.GetString("ReactionMixText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Проба контрольная.
        /// </summary>
        public static string SampleControlText {
            get {
                return ResourceManager.GetString("SampleControlText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Отправка почты.
        /// </summary>
        public static string SendingMailProgressBarMessage {
            get {
                return ResourceManager.GetString("SendingMailProgressBarMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Серия.
        /// </summary>
        public static string SerieWord {
            get {
                return ResourceManager.GetString("SerieWord", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Файлы заданий на планшет (*.{0})|*.{0}.
        /// </summary>
        public static string TaskFilesFilterText {
            get {
                return ResourceManager.GetString("TaskFilesFilterText", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Значение.
        /// </summary>
        public static string ValueText {
            get {
                return ResourceManager.GetString("ValueText", resourceCulture);
            }
        }
    }
}
