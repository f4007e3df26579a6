using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;

namespace Utilities.Languages
{
    public static class LocalizationHelper
    {
        /// <summary>
        /// The cultures the program has texts for: its neutral language first, then every culture that has a
        /// folder of satellite assemblies (*.resources.dll) next to the program.
        /// </summary>
        public static IList<CultureInfo> GetAvailableLanguages()
        {
            var languages = new List<CultureInfo> { GetNeutralLanguage() };
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string directory in Directory.GetDirectories(baseDirectory))
            {
                CultureInfo culture;
                try
                {
                    culture = CultureInfo.GetCultureInfo(Path.GetFileName(directory));
                }
                catch (CultureNotFoundException)
                {
                    continue;
                }
                if (culture.Equals(CultureInfo.InvariantCulture) || languages.Contains(culture))
                    continue;
                if (Directory.GetFiles(directory, "*.resources.dll").Length > 0)
                    languages.Add(culture);
            }
            return languages;
        }

        private static CultureInfo GetNeutralLanguage()
        {
            Assembly program = Assembly.GetEntryAssembly();
            var attribute = program == null ? null
                : (NeutralResourcesLanguageAttribute)Attribute.GetCustomAttribute(program, typeof(NeutralResourcesLanguageAttribute));
            // the program's own texts (its .resx files) are Russian
            return CultureInfo.GetCultureInfo(attribute != null ? attribute.CultureName : "ru-RU");
        }
    }
}
