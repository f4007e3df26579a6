/*
 * Tests driver discovery, then the task deletion and the task run against the migrated database.
 * DeviceModelManagerTests needs no database: it copies DeviceDriver.dll from the test output into
 * a temp Drivers folder. The DataBaseHelperTests insert rows with foreign-key checks off inside
 * one shared connection scope. They then call the code under test and read the tables back through
 * the entities' Exists, Find and SingleOrDefault.
 */
using System;
using System.IO;
using System.Linq;
using DataAccess.Entities;
using DeviceHighDriverLib;
using DeviceHighDriverLib.Helpers;
using SubSonic.DataProviders;
using SubSonic.Query;
using Xunit;

namespace Rotor.Tests
{
    public class DeviceModelManagerTests
    {
        [Fact]
        public void Finds_the_stand_in_driver_in_a_filled_Drivers_folder_and_nothing_in_an_empty_one()
        {
            // A new GUID folder per run keeps leftovers of earlier runs out. The finally block
            // removes it even when an assert fails.
            string drivers = Path.Combine(Path.GetTempPath(), "rotor-drivers-" + Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(drivers);
                // The empty folder must give no model types at all.
                Assert.Empty(new PluginLoader(drivers).GetAllTypes<IRotorDeviceModel>());

                // The dll goes into a subfolder of drivers, not into drivers itself. The loader is
                // still given only the parent folder.
                string model = Directory.CreateDirectory(Path.Combine(drivers, "StandInPcr")).FullName;
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceDriver.dll"), Path.Combine(model, "DeviceDriver.dll"));
                // Single fails if the copied dll yields no IRotorDeviceModel type or more than
                // one.
                var found = new PluginLoader(drivers).GetAllTypes<IRotorDeviceModel>().Single();

                Assert.Equal("Stand-in PCR", found.Name);
                Assert.Contains(found.Units, o => o.Name == "72-луночный ротор");
                found.Initialize(null);
                Assert.True(found.IsInitialized);
            }
            finally
            {
                Directory.Delete(drivers, true);
            }
        }
    }

    /// <summary>
    /// The collection makes xUnit build the fixture, and so the migrated database, before these
    /// tests run, even though no constructor here asks for it.
    /// </summary>
    [Collection("Database")]
    public class DataBaseHelperTests
    {
        /// <summary>
        /// Saves and returns the same object, so a new entity can be built, stored and used in one
        /// expression. Later lines read its Id after the save, for example task.Id.
        /// </summary>
        private static T Saved<T>(T entity) where T : EntityBase<T>, new()
        {
            entity.Save();
            return entity;
        }

        private static DeviceTask Task(string name)
        {
            // Fills the creation and modification fields that every task row here carries.
            return Saved(new DeviceTask { Name = name, CreatedOn = DateTime.Now, ModifiedOn = DateTime.Now, CreatedBy = "t", ModifiedBy = "t" });
        }

        [Fact]
        public void DeleteDeviceTask_removes_the_rows_of_the_task_and_keeps_its_orders_and_other_tasks()
        {
            // A GUID in the name keeps these tasks apart from those of other tests and runs.
            string name = "del-" + Guid.NewGuid().ToString("N");
            IDataProvider provider = new ROTOR_DB_dboDB().Provider;
            DeviceTask task, other;
            DeviceTaskMethodic analysis, otherAnalysis;
            SampleOrder order;
            SampleResult result, otherResult;
            ReagentRepeat repeat;
            RunResult runResult;
            // The rows point at methodics, samples and tests that this test does not create.
            using (var scope = new SharedDbConnectionScope(provider))
            {
                new CodingHorror(provider, "SET FOREIGN_KEY_CHECKS = 0").Execute();
                task = Task(name);
                other = Task(name + "-other");
                analysis = Saved(new DeviceTaskMethodic { IdTask = task.Id, CreatedOn = DateTime.Now, CreatedBy = "t" });
                otherAnalysis = Saved(new DeviceTaskMethodic { IdTask = other.Id, CreatedOn = DateTime.Now, CreatedBy = "t" });
                // Only the first task's position refers to this repeat, and the assert on
                // ReagentRepeat expects it deleted with that position.
                repeat = Saved(new ReagentRepeat());
                Saved(new DeviceTaskMethodicPosition { IdTaskMethodic = analysis.Id, PositionNum = 1, IdReagentRepeat = repeat.Id });
                Saved(new DeviceTaskMethodicPosition { IdTaskMethodic = otherAnalysis.Id, PositionNum = 1 });
                // The order refers to the deleted task's analysis. The asserts expect the order
                // row to stay with IdTaskMethodic cleared, not removed.
                order = Saved(new SampleOrder { IdTaskMethodic = analysis.Id, CreatedOn = DateTime.Now, ModifiedOn = DateTime.Now, CreatedBy = "t", ModifiedBy = "t" });
                result = Saved(new SampleResult { IdOrder = order.Id, IdTask = task.Id, IdTaskMethodic = analysis.Id, CreatedOn = DateTime.Now, ModifiedOn = DateTime.Now, CreatedBy = "t", ModifiedBy = "t" });
                // Shares the order with result but belongs to the other task. It must survive, so
                // deletion may not go by order.
                otherResult = Saved(new SampleResult { IdOrder = order.Id, IdTask = other.Id, IdTaskMethodic = otherAnalysis.Id, CreatedOn = DateTime.Now, ModifiedOn = DateTime.Now, CreatedBy = "t", ModifiedBy = "t" });
                Saved(new SampleResultSet { IdResult = result.Id });
                runResult = Saved(new RunResult { IdTask = task.Id, IdTaskMethodic = analysis.Id });
                Saved(new RunResultSet { IdResult = runResult.Id });
                Saved(new ResultFunctionParameterValue { IdDeviceTaskMethodic = analysis.Id, ResultFunctionParameterName = "Ct" });
                Saved(new CalibrationTaskMethodic { IdTaskMethodic = analysis.Id });
                // Checks are turned back on before the scope ends. DeleteDeviceTask then runs
                // outside the scope under normal foreign-key rules.
                new CodingHorror(provider, "SET FOREIGN_KEY_CHECKS = 1").Execute();
            }

            DataBaseHelper.DeleteDeviceTask(task);

            long t = task.Id, a = analysis.Id, r = result.Id, rr = runResult.Id, rep = repeat.Id;
            Assert.False(DeviceTask.Exists(o => o.Id == t));
            Assert.False(DeviceTaskMethodic.Exists(o => o.IdTask == t));
            Assert.False(DeviceTaskMethodicPosition.Exists(o => o.IdTaskMethodic == a));
            Assert.False(ReagentRepeat.Exists(o => o.Id == rep));
            Assert.False(SampleResult.Exists(o => o.IdTaskMethodic == a));
            Assert.False(SampleResultSet.Exists(o => o.IdResult == r));
            Assert.False(RunResultSet.Exists(o => o.IdResult == rr));
            Assert.False(ResultFunctionParameterValue.Exists(o => o.IdDeviceTaskMethodic == a));
            Assert.False(CalibrationTaskMethodic.Exists(o => o.IdTaskMethodic == a));
            long orderId = order.Id, oa = otherAnalysis.Id, or = otherResult.Id;
            // SingleOrDefault would give null and throw here if the order row had been deleted, so
            // this also proves the row is kept.
            Assert.Null(SampleOrder.SingleOrDefault(o => o.Id == orderId).IdTaskMethodic);
            // Rows of the other task must be untouched.
            Assert.True(DeviceTaskMethodicPosition.Exists(o => o.IdTaskMethodic == oa));
            Assert.True(SampleResult.Exists(o => o.Id == or));
        }

        [Fact]
        public void A_task_of_the_stand_in_holds_its_sample_and_control_and_a_run_leaves_it_complete_with_results_to_check()
        {
            string name = "run-" + Guid.NewGuid().ToString("N");
            // Each run writes results into its own temp folder.
            DeviceTaskManager.ResultsPath = Path.Combine(Path.GetTempPath(), name);
            DeviceTaskManager.OldSamplesIgnoreLastDays = 1;
            IDataProvider provider = new ROTOR_DB_dboDB().Provider;
            DeviceTask task;
            SampleOrder order;
            ReagentSerie serie;
            Methodic methodic;
            // The methodic points at a group, model and compatibility that this test does not create.
            using (var scope = new SharedDbConnectionScope(provider))
            {
                new CodingHorror(provider, "SET FOREIGN_KEY_CHECKS = 0").Execute();
                methodic = Saved(new Methodic { Name = name, ShortName = name, Code = name, Status = 1 });
                serie = Saved(new ReagentSerie { IdMethodic = methodic.Id, Serie = name, ExpirationOn = DateTime.Today.AddDays(30) });
                Saved(new Reagent { IdMethodic = methodic.Id, Name = "K+", Type = 1, RequireConstraint = 1 });
                // Number takes the first 12 characters of name: "run-" plus the first 8 hex digits
                // of the GUID.
                var sample = Saved(new Sample { Prefix = "", Number = name.Substring(0, 12), Suffix = "", IdBiomaterial = Saved(new Biomaterial { Name = name, Designation = "B" }).Id, SamplingDate = DateTime.Today });
                // The order links sample and methodic but no analysis yet. After the run it is
                // expected to point at the analysis the run created.
                order = Saved(new SampleOrder { IdSample = sample.Id, IdMethodic = methodic.Id });
                task = Task(name);
                new CodingHorror(provider, "SET FOREIGN_KEY_CHECKS = 1").Execute();
            }
            // The driver class is used directly from the referenced DeviceDriver assembly, not
            // through PluginLoader.
            var model = new DeviceDriver.StandInDeviceModel();
            model.Initialize(null);

            DeviceDriver.StandInDeviceModel.AddAnalysis(task, methodic, serie);
            Assert.True(model.RunTask(task));

            // Single requires AddAnalysis to have created exactly one analysis for this task.
            var analysis = DeviceTaskMethodic.Find(o => o.IdTask == task.Id).Single();
            var positions = analysis.DeviceTaskMethodicPositions.ToList();
            // The first position must hold the order's sample and the second none. The check
            // depends on the order in which DeviceTaskMethodicPositions returns them.
            Assert.Equal(new long?[] { order.IdSample, null }, positions.Select(o => o.IdSample));
            // The second position, which has no sample, must carry a reagent repeat.
            Assert.NotNull(positions[1].IdReagentRepeat);
            long orderId = order.Id, taskId = task.Id;
            Assert.Equal(analysis.Id, SampleOrder.SingleOrDefault(o => o.Id == orderId).IdTaskMethodic);
            // Status 1: repeat and recalculation are offered; results are checked before it becomes 2.
            Assert.Equal(1, DeviceTask.SingleOrDefault(o => o.Id == taskId).Status);
            // Directory.Delete throws if the folder is missing, so the test also fails when the
            // run never created ResultsPath.
            Directory.Delete(DeviceTaskManager.ResultsPath, true);
        }
    }
}
