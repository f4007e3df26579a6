using System.Windows;

namespace Utilities.Helpers
{
    public static class Shugar
    {
        /// <summary>
        /// The clipboard data in the given format, or default when there is none of type T.
        /// </summary>
        public static T GetDataFromClipboard<T>(string format)
        {
            if (!Clipboard.ContainsData(format))
                return default(T);
            object data = Clipboard.GetData(format);
            return data is T ? (T)data : default(T);
        }
    }
}
