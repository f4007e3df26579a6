// Stand-in for the DDay.Update update service: no updates are fetched; it only tells a new version's first start.
using System;
using System.IO;
using System.Reflection;

namespace DDay.Update
{
    public static class UpdateManager
    {
        /// <summary>
        /// Runs <paramref name="onUpdated"/> once when the program's version differs from the version that ran last.
        /// </summary>
        public static void ServiceBootstrapFiles(Action onUpdated)
        {
            Assembly program = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
            string version = program.GetName().Version.ToString();
            string folder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                program.GetName().Name);
            string versionFile = Path.Combine(folder, "LastRunVersion.txt");
            if (File.Exists(versionFile) && File.ReadAllText(versionFile).Trim() == version)
                return;
            if (onUpdated != null)
                onUpdated();
            Directory.CreateDirectory(folder);
            File.WriteAllText(versionFile, version);
        }
    }
}
