/*
 * Checks the database that DatabaseFixture migrated, and the SubsonicMigrator itself. Strings
 * opens its own MySQL connection on the fixture's connection string and returns the first column
 * of each row. Migrator fills a migrator with the given updates in order. Migrate applies those
 * not recorded in DBVersions and raises OnBackup, OnStart, OnOneDone and OnFinish. One test also
 * checks that ReportsManager restores a field removed from the statistics report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DataAccess.Entities;
using MySql.Data.MySqlClient;
using SubSonic.Schema;
using SubSonic.SqlGeneration.Schema;
using Update2VersionBase;
using VersionMigrator;
using Xunit;

namespace Rotor.Tests
{
    [Collection("Database")]
    public class VersionMigratorTests
    {
        private readonly DatabaseFixture db;

        public VersionMigratorTests(DatabaseFixture db)
        {
            this.db = db;
        }

        // J1: the fixture brought the schema file up through every update of App.
        [Fact]
        public void FreshDatabase_RecordsEveryUpdate_AndHoldsWhatTheEntitiesRead()
        {
            var names = DatabaseFixture.AppUpdates().Select(u => u.GetType().Name).ToList();
            // The expected count must be raised whenever an update is added to AppUpdates.
            Assert.Equal(93, names.Count);
            // Except leaves the update names that have no DBVersions row, and none may be left.
            Assert.Empty(names.Except(Strings("SELECT Version FROM DBVersions")));

            // These are the lower-cased table.column pairs of the current schema.
            var present = new HashSet<string>(Strings(
                "SELECT LOWER(CONCAT(TABLE_NAME, '.', COLUMN_NAME)) FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE()"));
            var tables = new HashSet<string>(present.Select(c => c.Split('.')[0]));
            // Every concrete class with a table-name override is an entity, and its lower-cased
            // table name must exist.
            var entityTables = typeof(ROTOR_DB_dboDB).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SubSonicTableNameOverrideAttribute), false))
                .Select(t => TableFactory.FromType(t, ROTOR_DB_dboDB.dbo).Name.ToLowerInvariant());
            Assert.Empty(entityTables.Except(tables));

            // Every column of the entity types the updates sync is there.
            var synced = DatabaseFixture.AppUpdates().SelectMany(u => u.GetDBTypes4Update())
                .SelectMany(t => TableFactory.FromType(t, ROTOR_DB_dboDB.dbo).Columns)
                .Select(c => (c.Table.Name + "." + c.Name).ToLowerInvariant());
            Assert.Empty(synced.Except(present));

            // The sync leaves keys as the updates' SQL made them: no AUTO_INCREMENT comes back.
            Assert.Empty(Strings("SELECT TABLE_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() "
                + "AND TABLE_NAME IN ('graphs', 'graphcomponents', 'archivedsamples') AND EXTRA LIKE '%auto_increment%'"));
        }

        [Fact]
        public void SecondRun_AppliesNothing_AndMakesNoBackup()
        {
            // The database is already up to date, so no update is pending.
            var migrator = Migrator(DatabaseFixture.AppUpdates());
            var events = new List<string>();
            migrator.OnBackup += f => events.Add("backup");
            migrator.OnStart += n => events.Add("start");
            migrator.OnOneDone += () => events.Add("done");
            int before = Strings("SELECT Version FROM DBVersions").Count;

            migrator.Migrate(new ROTOR_DB_dboDB());

            // With nothing to apply, the migrator raises no event, not even a backup.
            Assert.Empty(events);
            Assert.Equal(before, Strings("SELECT Version FROM DBVersions").Count);
        }

        [Fact]
        public void FailingCommand_StopsTheRun_AndLeavesTheUpdateUnrecorded()
        {
            // Three updates follow all of App's: one creates a table, one deletes from a table
            // that does not exist, and one comes after it.
            var updates = DatabaseFixture.AppUpdates();
            updates.Add(new CreatesTable());
            updates.Add(new FailingCommand());
            updates.Add(new Versions.Updates.UpdateToTest());
            var migrator = Migrator(updates);
            var events = new List<string>();
            migrator.OnBackup += f => events.Add("backup");
            migrator.OnStart += n => events.Add("start " + n);
            migrator.OnOneDone += () => events.Add("done");
            migrator.OnFinish += () => events.Add("finish");

            var error = Assert.Throws<MySqlException>(() => migrator.Migrate(new ROTOR_DB_dboDB()));

            Assert.Contains("migrator_no_such_table", error.Message);
            // There is one backup and a start reporting 3 pending updates. Done fires only for
            // CreatesTable, and finish is raised although the run throws, so nothing after the
            // failing update runs.
            Assert.Equal(new[] { "backup", "start 3", "done", "finish" }, events);
            var recorded = Strings("SELECT Version FROM DBVersions");
            Assert.Contains("CreatesTable", recorded);
            Assert.DoesNotContain("FailingCommand", recorded);
            Assert.DoesNotContain("UpdateToTest", recorded);
            // The table made before the failure stays, so earlier updates are not rolled back.
            Assert.Single(Strings("SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = 'migrator_test'"));
        }

        // UpdateTo16_s: the statistics report gets back the data field it lacks.
        [Fact]
        public void StatisticsReportUpdate_AddsTheFieldTheReportLacks()
        {
            // ReportsPath is a static property of Settings, read by reflection.
            var settings = typeof(Versions.Updates.UpdateTo0).Assembly.GetType("Rotor.Properties.Settings", true);
            string report = Path.Combine((string)settings.GetProperty("ReportsPath").GetValue(null), "StatisticsBlank.rdlc");
            // The repository's report loses its last Field element and is saved where the program
            // reads reports, so the update has something to restore.
            var doc = XDocument.Load(DatabaseFixture.RepositoryFile("src", "Reports", "ReportFiles", "StatisticsBlank.rdlc"));
            var field = doc.Descendants().Last(e => e.Name.LocalName == "Field");
            field.Remove();
            doc.Save(report);

            // The update must put the removed field back, and it is found again by its Name
            // attribute.
            Reports.ReportsManager.UpdateStatisticsReport();

            var fields = XDocument.Load(report).Descendants().Where(e => e.Name.LocalName == "Field").Select(e => (string)e.Attribute("Name"));
            Assert.Contains((string)field.Attribute("Name"), fields);
        }

        private static SubsonicMigrator<DBVersion> Migrator(IEnumerable<Update> updates)
        {
            // Updates are added in the order given, and Migrate applies the pending ones in that
            // order.
            var migrator = new SubsonicMigrator<DBVersion>(null);
            foreach (var update in updates)
            {
                migrator.Versions.Add(update);
            }
            return migrator;
        }

        /// <summary>
        /// Each call uses a new connection closed by using, and returns the first column of every
        /// row read with GetString.
        /// </summary>
        private List<string> Strings(string sql)
        {
            var values = new List<string>();
            using (var connection = new MySqlConnection(db.ConnectionString))
            using (var command = new MySqlCommand(sql, connection))
            {
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        values.Add(reader.GetString(0));
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// Its table and its DBVersions row show that updates done before a failure stay applied.
        /// </summary>
        private class CreatesTable : Update
        {
            public override IEnumerable<string> GetDBCommands4Update()
            {
                return new[] { "CREATE TABLE migrator_test (Id BIGINT NOT NULL PRIMARY KEY);" };
            }
        }

        /// <summary>
        /// Its only statement fails with a MySqlException naming the missing table.
        /// </summary>
        private class FailingCommand : Update
        {
            public override IEnumerable<string> GetDBCommands4Update()
            {
                return new[] { "DELETE FROM migrator_no_such_table;" };
            }
        }
    }
}
