/*
 * Shows a message window built in code and reports which button ended it. The ShowError, ShowInfo,
 * ShowWarning and AskQuestion overloads pick a caption, a button set and an icon, and all end in
 * the five-argument Show. That Show builds a MessageWindow inside UiThread.Invoke, gives it an
 * owner when UiThread.FindOwner returns one, and blocks in ShowDialog. The window lays out the
 * requested buttons in a fixed order, and each button writes its own answer to Result before
 * closing.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace ControlLibrary.Popups.MessageBox
{
    public enum MessageDialogResult
    {
        /// <summary>
        /// Zero, so a MessageWindow's Result reads None until a button writes it.
        /// </summary>
        None = 0,
        Ok,
        Yes,
        No,
        YesToAll,
        Retry,
        Cancel
    }

    /// <summary>
    /// Each button is its own bit so sets can be combined with |; the last three members are
    /// ready-made sets. The bit values do not line up with MessageDialogResult, so ToResult maps
    /// them case by case.
    /// </summary>
    [Flags]
    public enum MessageDialogButton
    {
        Ok = 1,
        Yes = 2,
        No = 4,
        YesToAll = 8,
        Retry = 16,
        Cancel = 32,
        YesNo = Yes | No,
        YesNoCancel = Yes | No | Cancel,
        YesYesToAllNoRetryCancel = Yes | YesToAll | No | Retry | Cancel
    }

    // Modal message box of the program; callable from any thread, also before an Application exists.
    public static class MessageDialog
    {
        public static void ShowError(string message)
        {
            // Uses the shared error caption. The one-argument ShowInfo and ShowWarning work the
            // same way with their own captions.
            ShowError(message, Texts.ErrorCaption);
        }

        public static void ShowError(string message, string caption)
        {
            Show(message, caption, MessageDialogButton.Ok, MessageBoxImage.Error);
        }

        /// <summary>
        /// Passes details on as the extra action, so the error window gets a Details button beside
        /// OK.
        /// </summary>
        public static void ShowError(string message, Action details)
        {
            Show(message, Texts.ErrorCaption, MessageDialogButton.Ok, MessageBoxImage.Error, details);
        }

        public static void ShowInfo(string message)
        {
            ShowInfo(message, Texts.InfoCaption);
        }

        public static void ShowInfo(string message, string caption)
        {
            Show(message, caption, MessageDialogButton.Ok, MessageBoxImage.Information);
        }

        public static void ShowWarning(string message)
        {
            ShowWarning(message, Texts.WarningCaption);
        }

        public static void ShowWarning(string message, string caption)
        {
            Show(message, caption, MessageDialogButton.Ok, MessageBoxImage.Warning);
        }

        public static bool AskQuestion(string message, string caption)
        {
            // Only Yes gives true; No and a window closed without a button (None) both give false.
            return Show(message, caption, MessageDialogButton.YesNo, MessageBoxImage.Question) == MessageDialogResult.Yes;
        }

        public static MessageDialogResult AskQuestion(string message, MessageDialogButton buttons)
        {
            // The answer is one of the buttons named in buttons, or None when the window is closed
            // without one.
            return Show(message, Texts.QuestionCaption, buttons, MessageBoxImage.Question);
        }

        public static MessageDialogResult Show(string message, string caption, MessageDialogButton buttons, MessageBoxImage icon)
        {
            return Show(message, caption, buttons, icon, null);
        }

        // extra: runs from an additional button while the question stays open. Closing the window answers None.
        public static MessageDialogResult Show(string message, string caption, MessageDialogButton buttons, MessageBoxImage icon, Action extra)
        {
            // The window is built, shown and read inside UiThread.Invoke, and its Result is handed
            // back from there to the caller.
            return UiThread.Invoke(() =>
            {
                var window = new MessageWindow(message, caption, buttons, icon, extra);
                // The owner is set first because the start location depends on it: CenterOwner
                // only when an owner was found, otherwise the screen centre.
                window.Owner = UiThread.FindOwner(window);
                window.WindowStartupLocation = window.Owner != null
                    ? WindowStartupLocation.CenterOwner
                    : WindowStartupLocation.CenterScreen;
                window.ShowDialog();
                return window.Result;
            });
        }

        private sealed class MessageWindow : Window
        {
            /// <summary>
            /// Left-to-right button order, independent of the bit values. For example, YesNoCancel
            /// gives Yes, No, Cancel, and YesYesToAllNoRetryCancel gives Yes, Yes to all, No,
            /// Retry, Cancel.
            /// </summary>
            private static readonly MessageDialogButton[] order =
            {
                MessageDialogButton.Yes, MessageDialogButton.YesToAll, MessageDialogButton.No,
                MessageDialogButton.Retry, MessageDialogButton.Ok, MessageDialogButton.Cancel
            };

            public MessageDialogResult Result { get; private set; }

            public MessageWindow(string message, string caption, MessageDialogButton buttons, MessageBoxImage icon, Action extra)
            {
                Title = caption;
                SizeToContent = SizeToContent.WidthAndHeight;
                ResizeMode = ResizeMode.NoResize;
                ShowInTaskbar = Application.Current == null;
                Topmost = true;
                MinWidth = 300;
                MaxWidth = 700;

                var panel = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Margin = new Thickness(8)
                };
                // The Details button comes first, at the left of the row. Its handler does not
                // close the window, so extra can run any number of times.
                if (extra != null)
                {
                    var details = new Button { Content = Texts.Details, MinWidth = 80, Margin = new Thickness(4) };
                    details.Click += (s, e) => extra();
                    panel.Children.Add(details);
                }
                // Only the first Yes or Ok in order becomes the default button with the OK style.
                // Since Yes comes before Ok, a set holding both gives the default to Yes and
                // leaves Ok plain.
                bool styledOk = false;
                foreach (var b in order)
                {
                    if ((buttons & b) == 0)
                    {
                        continue;
                    }
                    var button = new Button { Content = Texts.ButtonText(b), MinWidth = 80, Margin = new Thickness(4) };
                    if (!styledOk && (b == MessageDialogButton.Yes || b == MessageDialogButton.Ok))
                    {
                        styledOk = true;
                        button.IsDefault = true;
                        OkCancelView.ApplyStyle(button, OkCancelView.OkButtonStyle);
                    }
                    else if (b == MessageDialogButton.Cancel)
                    {
                        // As the cancel button it is pressed by Escape, so Escape answers Cancel
                        // rather than None.
                        button.IsCancel = true;
                        OkCancelView.ApplyStyle(button, OkCancelView.CancelButtonStyle);
                    }
                    // Mapped once per button. Each Click handler keeps its own answer, writes it
                    // to Result and closes the window, which ends ShowDialog in Show.
                    var result = ToResult(b);
                    button.Click += (s, e) =>
                    {
                        Result = result;
                        Close();
                    };
                    panel.Children.Add(button);
                }

                var body = new DockPanel { Margin = new Thickness(12, 12, 12, 0) };
                var image = IconImage(icon);
                if (image != null)
                {
                    DockPanel.SetDock(image, Dock.Left);
                    body.Children.Add(image);
                }
                body.Children.Add(new TextBlock
                {
                    Text = message,
                    TextWrapping = TextWrapping.Wrap,
                    VerticalAlignment = VerticalAlignment.Center
                });

                var root = new DockPanel();
                // The button row is added before the body because the last child of a DockPanel
                // fills the remaining space; the message therefore takes everything above the
                // buttons.
                DockPanel.SetDock(panel, Dock.Bottom);
                root.Children.Add(panel);
                root.Children.Add(body);
                Content = root;
            }

            /// <summary>
            /// Called only with the single bits from order; Ok falls through to the default branch.
            /// </summary>
            private static MessageDialogResult ToResult(MessageDialogButton b)
            {
                switch (b)
                {
                    case MessageDialogButton.Yes: return MessageDialogResult.Yes;
                    case MessageDialogButton.No: return MessageDialogResult.No;
                    case MessageDialogButton.YesToAll: return MessageDialogResult.YesToAll;
                    case MessageDialogButton.Retry: return MessageDialogResult.Retry;
                    case MessageDialogButton.Cancel: return MessageDialogResult.Cancel;
                    default: return MessageDialogResult.Ok;
                }
            }

            /// <summary>
            /// Turns the matching system icon into a 32 by 32 WPF image for the left of the
            /// message. Any other MessageBoxImage, such as None, gives null, and the message is
            /// shown without an icon.
            /// </summary>
            private static System.Windows.Controls.Image IconImage(MessageBoxImage icon)
            {
                Icon systemIcon;
                switch (icon)
                {
                    case MessageBoxImage.Error: systemIcon = SystemIcons.Error; break;
                    case MessageBoxImage.Warning: systemIcon = SystemIcons.Warning; break;
                    case MessageBoxImage.Question: systemIcon = SystemIcons.Question; break;
                    case MessageBoxImage.Information: systemIcon = SystemIcons.Information; break;
                    default: return null;
                }
                // Builds a WPF bitmap from the native icon handle; Int32Rect.Empty takes the whole
                // icon.
                return new System.Windows.Controls.Image
                {
                    Source = Imaging.CreateBitmapSourceFromHIcon(systemIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions()),
                    Width = 32,
                    Height = 32,
                    Margin = new Thickness(0, 0, 12, 0),
                    VerticalAlignment = VerticalAlignment.Top
                };
            }
        }
    }
}
