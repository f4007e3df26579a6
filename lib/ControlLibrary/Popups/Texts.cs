/*
 * Holds the Russian captions and button labels that the library's own popups use, as constants.
 * ButtonText maps a MessageDialogButton value to its label.
 */
using ControlLibrary.Popups.MessageBox;

namespace ControlLibrary.Popups
{
    // Captions and button texts of the library's own windows.
    internal static class Texts
    {
        public const string ErrorCaption = "Ошибка";
        public const string InfoCaption = "Информация";
        public const string WarningCaption = "Предупреждение";
        public const string QuestionCaption = "Вопрос";
        public const string Details = "Подробнее...";
        public const string Ok = "ОК";
        public const string Cancel = "Отмена";
        public const string Apply = "Применить";
        public const string Reset = "Сбросить";
        public const string From = "с";
        public const string To = "по";

        /// <summary>
        /// Yes, No, YesToAll and Retry have their own labels. Cancel reuses the Cancel constant,
        /// and any other value falls through to the Ok label.
        /// </summary>
        public static string ButtonText(MessageDialogButton button)
        {
            switch (button)
            {
                case MessageDialogButton.Yes: return "Да";
                case MessageDialogButton.No: return "Нет";
                case MessageDialogButton.YesToAll: return "Да для всех";
                case MessageDialogButton.Retry: return "Повторить";
                case MessageDialogButton.Cancel: return Cancel;
                default: return Ok;
            }
        }
    }
}
