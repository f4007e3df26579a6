/*
 * A borderless, fixed-size window whose only content is one padded, gray-framed line of text from
 * the resources.
 */
using System.Windows;
using System.Windows.Controls;

namespace Rotor
{
    /// <summary>
    /// Window shown by Splash&lt;SplashWnd&gt; while the device drivers and the menu load.
    /// </summary>
    public class SplashWnd : Window
    {
        public SplashWnd()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            // The window's size follows the text plus its 40 by 24 padding, so a longer message
            // widens the window instead of being cut off.
            SizeToContent = SizeToContent.WidthAndHeight;
            Content = new Border
            {
                BorderThickness = new Thickness(1),
                BorderBrush = System.Windows.Media.Brushes.Gray,
                Padding = new Thickness(40, 24, 40, 24),
                Child = new TextBlock { Text = Properties.Resources.DriversInitialization, FontSize = 16 }
            };
        }
    }
}
