// Stand-in for the fyiReporting RDL report designer: a window that edits the report definition (.rdlc) as XML text and saves it.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace fyiReporting.RdlDesign
{
    /// <summary>
    /// This designer is a WPF window, whereas the fyiReporting designer is a Windows Forms form.
    /// </summary>
    public class RdlDesigner : Window
    {
        private readonly TextBox text = new TextBox
        {
            AcceptsReturn = true,
            AcceptsTab = true,
            FontFamily = new System.Windows.Media.FontFamily("Consolas"),
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto
        };

        private string filePath;

        public RdlDesigner()
        {
            Width = 900;
            Height = 700;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var save = new Button { Content = "Сохранить", Margin = new Thickness(4), Padding = new Thickness(12, 2, 12, 2), HorizontalAlignment = HorizontalAlignment.Right };
            save.Click += (s, e) => Save();
            var panel = new DockPanel();
            DockPanel.SetDock(save, Dock.Bottom);
            panel.Children.Add(save);
            panel.Children.Add(text);
            Content = panel;
        }

        public void OpenFile(string path)
        {
            filePath = path;
            Title = Path.GetFileName(path);
            text.Text = File.ReadAllText(path);
        }

        // Only a well-formed definition is written back.
        private void Save()
        {
            try
            {
                XDocument.Parse(text.Text);
                File.WriteAllText(filePath, text.Text);
                Close();
            }
            catch (System.Xml.XmlException ex)
            {
                MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
