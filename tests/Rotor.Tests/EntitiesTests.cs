/*
 * Exercises the entity layer against the migrated database. It covers save and read-back with
 * related rows, lambda queries checked against hand-written SQL, delete by expression, a save that
 * breaks a foreign key, and a save with a preset Id. Every test but the last filters its rows by a
 * 12-character tag, so rows left by other tests or runs do not change the counts. The last uses a
 * random high Id instead.
 */
using System;
using System.Linq;
using DataAccess.Entities;
using DataAccess.Providers;
using SubSonic.Query;
using Xunit;

namespace Rotor.Tests
{
    [Collection("Database")]
    public class EntitiesTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test gets its own tag.
        /// </summary>
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 12);

        /// <summary>
        /// Taking the fixture makes xUnit build and migrate the database before any test here runs.
        /// </summary>
        public EntitiesTests(DatabaseFixture fixture)
        {
        }

        private Methodic NewMethodic(string shortName)
        {
            var methodic = new Methodic { Name = "Methodic " + shortName, ShortName = shortName, Status = 1 };
            methodic.Save();
            return methodic;
        }

        private DeviceTask NewTask(DeviceModel model, int status)
        {
            var task = new DeviceTask { Comment = tag, Status = status, DeviceModel = model };
            task.Save();
            return task;
        }

        [Fact]
        public void SampleWithPatientAndTwoOrdersIsReadBackWithItsOrders()
        {
            var biomaterial = new Biomaterial { Name = "Blood " + tag, Designation = "B" };
            biomaterial.Save();
            var first = NewMethodic("A" + tag);
            var second = NewMethodic("B" + tag);
            // The patient is assigned before it is saved: the sample takes its id when saved itself.
            var patient = new Patient { Info = "Patient " + tag };
            var sample = new Sample_Patient { Prefix = "P", Number = tag, Suffix = "S", Biomaterial = biomaterial, Patient = patient };
            patient.Save();
            sample.Save();
            // Orders are linked through the Sample and Methodic objects rather than by setting the
            // id columns.
            new SampleOrder { Sample = sample, Methodic = first }.Save();
            new SampleOrder { Sample = sample, Methodic = second }.Save();

            var read = Sample_Patient.Find(o => o.Number == tag).Single();
            Assert.Equal(sample.Id, read.Id);
            Assert.False(read.IsNew());
            Assert.Equal("Patient " + tag, read.PatientInfo);
            Assert.Equal(biomaterial.Name, read.BiomaterialName);
            var orders = new SampleMethodicsProvider { SearchExpression = o => o.IdSample == read.Id }.FetchAll();
            // Both sides are sorted, so the check does not depend on row order. "A"+tag sorts
            // before "B"+tag, which matches first before second.
            Assert.Equal(new[] { first.ShortName, second.ShortName }, orders.Select(o => o.ShortName).OrderBy(o => o));
            // None of these orders is in a task, and the provider is expected to report that as
            // -1.
            Assert.All(orders, o => Assert.Equal(-1, o.IdTaskMethodic));
        }

        [Fact]
        public void QueriesOnTwoFieldsGiveTheRowsOfTheSql()
        {
            // This makes two "A" rows and one "B" row with Number == tag. The "A" row saved after
            // the loop differs only in Number and must not match, so the SQL count is 2.
            foreach (var prefix in new[] { "A", "A", "B" })
            {
                new Sample { Prefix = prefix, Number = tag }.Save();
            }
            new Sample { Prefix = "A", Number = tag + "x" }.Save();

            // @1 and @2 take "A" and tag by position. ORDER BY Id here and OrderBy on the Find
            // result let the two sequences be compared element by element.
            var sql = new CodingHorror(ROTOR_DB_dboDB.dbo, "SELECT Id FROM Samples WHERE Prefix = @1 AND Number = @2 ORDER BY Id", "A", tag)
                .ExecuteTypedList<long>();
            Assert.Equal(2, sql.Count);
            Assert.Equal(sql, Sample.Find(o => o.Prefix == "A" && o.Number == tag).Select(o => o.Id).OrderBy(o => o));
            Assert.True(Sample.Exists(o => o.Prefix == "B" && o.Number == tag));
            // Only an "A" row has Number tag+"x", so no "B" row matches.
            Assert.False(Sample.Exists(o => o.Prefix == "B" && o.Number == tag + "x"));
            // SingleOrNew loads the one existing "B" row. For "C" it matches nothing and gives an
            // unsaved entity.
            var b = Sample.SingleOrNew(o => o.Prefix == "B" && o.Number == tag);
            Assert.False(b.IsNew());
            Assert.Equal("B", b.Prefix);
            Assert.True(Sample.SingleOrNew(o => o.Prefix == "C" && o.Number == tag).IsNew());
        }

        [Fact]
        public void DeleteWithExpressionRemovesOnlyTheMatchingTasks()
        {
            var model = new DeviceModel { Name = "Model " + tag };
            model.Save();
            var kept = NewTask(model, 1);
            NewTask(model, 3);
            NewTask(model, 3);

            // Both conditions must hold: the status-1 task with the same tag survives, and both
            // status-3 tasks go.
            DeviceTask.Delete(o => o.Comment == tag && o.Status == 3);

            Assert.Equal(new[] { kept.Id }, DeviceTask.Find(o => o.Comment == tag).Select(o => o.Id));
        }

        [Fact]
        public void SaveBreakingAForeignKeyThrowsAndWritesNothing()
        {
            // No DeviceModel row has Id -1, so the insert breaks the foreign key.
            var task = new DeviceTask { Comment = tag, IdDeviceModel = -1 };

            Assert.Throws<InvalidOperationException>(() => task.Save());

            // A failed save must leave the entity new and write no row with this tag.
            Assert.True(task.IsNew());
            Assert.False(DeviceTask.Exists(o => o.Comment == tag));
        }

        [Fact]
        public void SaveWithAnExplicitIdInsertsItThenUpdates()
        {
            // The Id falls between 900000000000 and 900000999999. The second object with the same
            // Id must update that row, because Single would throw if two rows existed.
            var id = 900000000000L + new Random().Next(1000000);
            new MethodicGroup { Id = id, Name = "first " + tag }.Save();
            new MethodicGroup { Id = id, Name = "second " + tag }.Save();

            Assert.Equal("second " + tag, MethodicGroup.Find(o => o.Id == id).Single().Name);
        }
    }
}
