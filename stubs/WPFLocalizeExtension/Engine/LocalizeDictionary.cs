// Stand-in for WPFLocalizeExtension's LocalizeDictionary: no XAML here uses its markup, so it only keeps the chosen culture.
using System.Globalization;

namespace WPFLocalizeExtension.Engine
{
    public sealed class LocalizeDictionary
    {
        private static readonly LocalizeDictionary instance = new LocalizeDictionary();

        private LocalizeDictionary()
        {
            Culture = CultureInfo.CurrentUICulture;
        }

        public static LocalizeDictionary Instance
        {
            get { return instance; }
        }

        public CultureInfo Culture { get; set; }
    }
}
