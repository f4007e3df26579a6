using System;
using System.Windows;
using System.Windows.Threading;

namespace Rotor.Helpers
{
    public static class Shugar
    {
        /// <summary>
        /// Спросить полтверждение с заданным текстом вопроса.
        /// </summary>
        /// <param name="confirmMessage">Сообщение-вопрос.</param>
        public static bool YesNoConfirm(string confirmMessage)
        {
            // Every dialog here uses the same application caption as its title.
            return ControlLibrary.Popups.MessageBox.MessageDialog.AskQuestion(confirmMessage, Properties.Resources.WelcomeText);
        }

        /// <summary>
        /// Вывод сообщение об ошибки с заданным текстом.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        public static void ShowErrorMessage(string message)
        {
            ControlLibrary.Popups.MessageBox.MessageDialog.ShowError(message, Properties.Resources.WelcomeText);
        }

        /// <summary>
        /// Вывод информационного сообщение с заданным текстом.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        public static void ShowInfoMessage(string message)
        {
            ControlLibrary.Popups.MessageBox.MessageDialog.ShowInfo(message, Properties.Resources.WelcomeText);
        }

        /// <summary>
        /// Вывод предупреждающего сообщения с заданным текстом.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        public static void ShowWarningMessage(string message)
        {
            ControlLibrary.Popups.MessageBox.MessageDialog.ShowWarning(message, Properties.Resources.WelcomeText);
        }

        /// <summary>
        /// Refresh a WPF UI element.
        /// </summary>
        /// <param name="uiElement">UI element to refresh.</param>
        public static void RefreshUI(this UIElement uiElement)
        {
            // Dispatcher.Invoke is synchronous, so this returns only after queued work at Render
            // priority or higher has run. This forces a repaint during long work on the UI thread.
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, Empty);
        }

        /// <summary>
        /// One shared no-op delegate, so a new one is not allocated on each refresh.
        /// </summary>
        private static readonly Action Empty = delegate {};
    }
}
