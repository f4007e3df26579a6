// Stand-in for the Ribbon preview library (Microsoft.Windows.Controls.Ribbon): net48's own ribbon controls under the old names.
using System.Windows;
using System.Windows.Input;
using Fw = System.Windows.Controls.Ribbon;

namespace Microsoft.Windows.Controls.Ribbon
{
    public class RibbonWindow : Fw.RibbonWindow
    {
    }

    // A routed command that carries its own handlers; a button using it binds them through a real CommandBinding.
    public class RibbonCommand : RoutedUICommand
    {
        public string LabelTitle
        {
            get { return Text; }
            set { Text = value; }
        }

        public event ExecutedRoutedEventHandler Executed;

        public new event CanExecuteRoutedEventHandler CanExecute;

        internal CommandBinding CreateBinding()
        {
            return new CommandBinding(this, RaiseExecuted, RaiseCanExecute);
        }

        private void RaiseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var handler = Executed;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        private void RaiseCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var handler = CanExecute;
            if (handler != null)
            {
                handler(sender, e);
            }
            else
            {
                e.CanExecute = Executed != null;
            }
        }
    }

    public class RibbonTab : Fw.RibbonTab
    {
        public string Label
        {
            get { return Header as string; }
            set { Header = value; }
        }
    }

    public class RibbonGroup : Fw.RibbonGroup
    {
    }

    public class RibbonButton : Fw.RibbonButton
    {
        private CommandBinding binding;

        static RibbonButton()
        {
            CommandProperty.OverrideMetadata(typeof(RibbonButton), new FrameworkPropertyMetadata(OnCommandChanged));
        }

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (RibbonButton)d;
            if (button.binding != null)
            {
                button.CommandBindings.Remove(button.binding);
                button.binding = null;
            }
            var command = e.NewValue as RibbonCommand;
            if (command != null)
            {
                button.binding = command.CreateBinding();
                button.CommandBindings.Add(button.binding);
                if (button.Label == null)
                {
                    button.Label = command.LabelTitle;
                }
            }
        }
    }
}
