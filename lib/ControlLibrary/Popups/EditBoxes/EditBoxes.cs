using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ControlLibrary.Popups.EditBoxes
{
    public enum EditBoxMode
    {
        // Any text, even an empty one, is accepted.
        NoValidation
    }

    // The view of a text prompt: one text box.
    public class EditBoxView : UserControl
    {
        private readonly TextBox textBox = new TextBox { MinWidth = 260 };

        public EditBoxView()
        {
            Content = textBox;
            Loaded += (s, e) => Keyboard.Focus(textBox);
        }

        public string Text
        {
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }
    }

    // Modal text prompt with the view TView.
    public class EditBoxBase<TView> where TView : EditBoxView, new()
    {
        // Returns the entered text, or null when the user cancels.
        public static string ShowWithTitle(string title, EditBoxMode mode)
        {
            return UiThread.Invoke(() =>
            {
                var view = new TView();
                return new OkCancelView(view).ShowDialog(title) ? view.Text : null;
            });
        }
    }

    // Modal list picker: returns the chosen item, or null when the user cancels.
    public class SelectFromListEditBox<T> where T : class
    {
        public static T Show(string title, string message, IEnumerable<T> items, string displayMemberPath)
        {
            return UiThread.Invoke(() =>
            {
                var list = new ListBox
                {
                    ItemsSource = items,
                    DisplayMemberPath = displayMemberPath,
                    MinWidth = 260,
                    MaxHeight = 400
                };
                var panel = new DockPanel();
                var text = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) };
                DockPanel.SetDock(text, Dock.Top);
                panel.Children.Add(text);
                panel.Children.Add(list);

                var view = new OkCancelView(panel) { IsOkEnabled = false };
                list.SelectionChanged += (s, e) => view.IsOkEnabled = list.SelectedItem != null;
                list.MouseDoubleClick += (s, e) =>
                {
                    if (list.SelectedItem != null)
                    {
                        view.Confirm();
                    }
                };
                return view.ShowDialog(title) ? (T)list.SelectedItem : null;
            });
        }
    }
}
