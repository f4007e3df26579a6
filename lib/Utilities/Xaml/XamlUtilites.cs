/*
 * Loads each XAML resource dictionary once by its relative component path, keeps it in a static
 * cache shared by all callers under a lock, and hands out typed resources from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace Utilities.Xaml
{
    public static class XamlUtilites
    {
        private static readonly Dictionary<string, ResourceDictionary> dictionaries = new Dictionary<string, ResourceDictionary>();

        /// <summary>
        /// The resource under key in the dictionary at "Assembly;component/Path.xaml" (with or without a leading
        /// '/'); default when the dictionary or the key is not there.
        /// </summary>
        public static T GetResource<T>(string resourceDictionaryPath, string key)
        {
            // Both path forms map to one cache entry: "Asm;component/X.xaml" and
            // "/Asm;component/X.xaml" both become "/Asm;component/X.xaml".
            string path = "/" + resourceDictionaryPath.TrimStart('/');
            ResourceDictionary dictionary;
            lock (dictionaries)
            {
                if (!dictionaries.TryGetValue(path, out dictionary))
                {
                    try
                    {
                        dictionary = Application.LoadComponent(new Uri(path, UriKind.Relative)) as ResourceDictionary;
                    }
                    catch (IOException)
                    {
                        dictionary = null;
                    }
                    // A failed load or non-dictionary content is cached as null, so later calls
                    // return default without loading again.
                    dictionaries[path] = dictionary;
                }
            }
            if (dictionary == null)
                return default(T);
            object value = dictionary[key];
            // A missing key reads as null and fails the type test, as does a value of another
            // type; both give default(T).
            return value is T ? (T)value : default(T);
        }
    }
}
