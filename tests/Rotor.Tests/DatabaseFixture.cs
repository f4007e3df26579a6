/*
 * Builds the shared test database once for every test class in the "Database" collection. The
 * constructor reads the server from the environment, recreates the database from the schema
 * script, points two static settings of the program at fresh temp folders, and then migrates over
 * the updates that AppUpdates parses out of App.xaml.cs. RepositoryFile locates src/ by walking
 * upward from the test output folder, so the fixture works from any build folder under the
 * repository.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DataAccess.Entities;
using MySql.Data.MySqlClient;
using Update2VersionBase;
using VersionMigrator;
using Xunit;

namespace Rotor.Tests
{
    /// <summary>
    /// xUnit builds one DatabaseFixture for all classes marked [Collection("Database")] and does
    /// not run tests of the same collection in parallel with each other.
    /// </summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
    {
    }

    /// <summary>
    /// The test database: a fresh rotor_db_dbo made from the schema file of src/ and brought to the
    /// newest version by the program's migrator over App's updates; ROTOR_DB_dboDB points at it.
    /// The server comes from ROTOR_TEST_DB (e.g. "Server=127.0.0.1;Port=3306;Uid=root;Pwd=...;").
    /// </summary>
    public class DatabaseFixture
    {
        public const string DatabaseName = "rotor_db_dbo";

        public DatabaseFixture()
        {
            string server = System.Environment.GetEnvironmentVariable("ROTOR_TEST_DB");
            if (string.IsNullOrEmpty(server))
            {
                throw new InvalidOperationException("ROTOR_TEST_DB is not set: the database tests need a MySQL/MariaDB server.");
            }
            ServerConnectionString = server;
            // For example, "Server=h;Uid=root;" becomes
            // "Server=h;Uid=root;Database=rotor_db_dbo;". TrimEnd keeps a trailing ';' in the
            // variable from producing ";;".
            ConnectionString = server.TrimEnd(';') + ";Database=" + DatabaseName + ";";

            // Runs on the server string, which names no database, because LoadSchema drops the
            // database before loading the script.
            LoadSchema(server);

            // The folders App sets at start, for the updates that touch report and driver files.
            string files = Path.Combine(Path.GetTempPath(), "rotor-tests-" + Guid.NewGuid().ToString("N"));
            // The Settings type is found by name with throwOnError set, so a missing type fails
            // the fixture at once. SetValue with a null target only works if ReportsPath and
            // DeviceDriversPath are static properties.
            var settings = typeof(Versions.Updates.UpdateTo0).Assembly.GetType("Rotor.Properties.Settings", true);
            settings.GetProperty("ReportsPath").SetValue(null, Directory.CreateDirectory(Path.Combine(files, "Reports")).FullName);
            settings.GetProperty("DeviceDriversPath").SetValue(null, Directory.CreateDirectory(Path.Combine(files, "Drivers")).FullName);

            ROTOR_DB_dboDB.ConnectionString = ConnectionString;
            var migrator = new SubsonicMigrator<DBVersion>(null);
            // Updates are added in the order App.xaml.cs lists them.
            foreach (Update update in AppUpdates())
            {
                migrator.Versions.Add(update);
            }
            migrator.Migrate(new ROTOR_DB_dboDB());
        }

        public string ServerConnectionString { get; private set; }

        public string ConnectionString { get; private set; }

        /// <summary>A new instance of every update App.xaml.cs registers, in its order.</summary>
        public static IList<Update> AppUpdates()
        {
            string app = File.ReadAllText(RepositoryFile("src", "App.xaml.cs"));
            var assembly = typeof(Versions.Updates.UpdateTo0).Assembly;
            // Only registrations written exactly as migrator.Versions.Add(new
            // Versions.Updates.Name()) are matched; group 1 is the class name.
            // CreateInstance(type, true) also accepts a non-public parameterless constructor.
            return Regex.Matches(app, @"migrator\.Versions\.Add\(new Versions\.Updates\.(\w+)\(\)\)")
                .Cast<Match>()
                .Select(m => (Update)Activator.CreateInstance(assembly.GetType("Rotor.Versions.Updates." + m.Groups[1].Value, true), true))
                .ToList();
        }

        public static string RepositoryFile(params string[] parts)
        {
            string relative = Path.Combine(parts);
            // Tries BaseDirectory, then each parent up to the root, and returns the first folder
            // that contains the relative path. For example, from tests/Rotor.Tests/bin/Debug it
            // reaches the repository root that holds src/App.xaml.cs.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string path = Path.Combine(dir.FullName, relative);
                if (File.Exists(path))
                {
                    return path;
                }
            }
            throw new FileNotFoundException("Not found above the test folder: " + relative);
        }

        private static void LoadSchema(string server)
        {
            using (var connection = new MySqlConnection(server))
            {
                connection.Open();
                // IF EXISTS lets the first run, with no database yet, pass as well as later runs
                // that replace the old one.
                using (var drop = new MySqlCommand("DROP DATABASE IF EXISTS " + DatabaseName, connection))
                {
                    drop.ExecuteNonQuery();
                }
                // The whole script is sent as one command. Because the connection names no
                // database and the old one was just dropped, the script itself must create
                // rotor_db_dbo.
                using (var load = new MySqlCommand(File.ReadAllText(RepositoryFile("src", "Database", "rotor_db_dbo.sql")), connection))
                {
                    load.ExecuteNonQuery();
                }
            }
        }
    }
}
