using System.Windows;
using System.Windows.Media;

namespace Utilities.Helpers
{
    public static class VisualHelper
    {
        /// <summary>
        /// The nearest ancestor of type T in the visual tree, or null.
        /// </summary>
        public static T GetVisualParent<T>(Visual child) where T : DependencyObject
        {
            DependencyObject current = child;
            while (current != null)
            {
                current = VisualTreeHelper.GetParent(current);
                var found = current as T;
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
