/*
 * Removes from the device drivers folder every file and directory that the given collection does
 * not list, matching each one by its path from the "Drivers\" segment onward. Files are deleted
 * during the walk, and directories are deleted in a second pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Utilities.Helpers;

using Rotor.Properties;

namespace Rotor.Versions
{
    /// <summary>
    /// Обновление файлов с данными
    /// </summary>
    public static class UpdateDataFiles
    {
        /// <summary>
        /// Удаляет лишние файлы, которые не обновлились
        /// </summary>
        /// <param name="originalCollection">Коллекция файлов полученных из программы</param>
        public static void RemoveExcessFiles(ICollection<string> originalCollection)
        {
            List<string> directories = new List<string>();
            string fileName;
            foreach (string filePath in IOHelper.GetFilesTree(Settings.DeviceDriversPath))
            {
                // Example: C:\App\Drivers\X\a.dll becomes Drivers\X\a.dll, which is the form
                // looked up in the collection.
                fileName = filePath.Remove(0, filePath.IndexOf("Drivers\\"));

                if (!originalCollection.Contains(fileName))
                {
                    if (Directory.Exists(filePath))
                        directories.Add(filePath);
                    else
                        File.Delete(filePath);
                }
            }

            // Directory.Delete without the recursive flag needs an empty directory, so it runs
            // only after the unlisted files have been deleted.
            foreach (string dirPath in directories)
            {
                Directory.Delete(dirPath);
            }
        }
    }
}
