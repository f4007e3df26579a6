using System.Collections.Generic;
using System.IO;

namespace Utilities.Helpers
{
    public static class IOHelper
    {
        /// <summary>
        /// Every file below rootPath (recursively), as paths that start with rootPath as given; with
        /// includeDirectories each directory comes right after its contents. Empty when rootPath does not exist.
        /// </summary>
        public static IEnumerable<string> GetFilesTree(string rootPath, bool includeDirectories = true)
        {
            var result = new List<string>();
            if (Directory.Exists(rootPath))
                AddTree(rootPath, includeDirectories, result);
            return result;
        }

        private static void AddTree(string directory, bool includeDirectories, List<string> result)
        {
            result.AddRange(Directory.GetFiles(directory));
            foreach (string subDirectory in Directory.GetDirectories(directory))
            {
                AddTree(subDirectory, includeDirectories, result);
                if (includeDirectories)
                    result.Add(subDirectory);
            }
        }
    }
}
