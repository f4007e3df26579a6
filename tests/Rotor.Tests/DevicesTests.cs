using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using DataAccess.Entities;
using DeviceHighDriverLib;
using DeviceHighDriverLib.Helpers;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;
using MethodicDescriptionLib;
using MethodicDescriptionLib.MethodicDescriptionFile.Read;
using MethodicDescriptionLib.Publication;
using SubSonic.DataProviders;
using SubSonic.Query;
using Xunit;

namespace Rotor.Tests
{
    public class MethodicPackageTests
    {
        private static byte[] Xml<T>(T value)
        {
            using (var stream = new MemoryStream())
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
                return stream.ToArray();
            }
        }

        // A zip of the entries in the order given; a null content is a directory entry.
        private static byte[] Zip(params KeyValuePair<string, byte[]>[] entries)
        {
            using (var stream = new MemoryStream())
            {
                using (var zip = new ZipOutputStream(stream) { IsStreamOwner = false })
                {
                    foreach (var entry in entries)
                    {
                        zip.PutNextEntry(new ZipEntry(entry.Value == null ? entry.Key + '\\' : entry.Key));
                        if (entry.Value != null)
                            zip.Write(entry.Value, 0, entry.Value.Length);
                    }
                    zip.Finish();
                }
                return stream.ToArray();
            }
        }

        private static KeyValuePair<string, byte[]> E(string name, byte[] content)
        {
            return new KeyValuePair<string, byte[]>(name, content);
        }

        private static List<KeyValuePair<string, byte[]>> Package(byte[] secondMethodic)
        {
            var matrix = new ResultInterpretationMatrixDescription { Id = 7, Name = "M" };
            matrix.ClauseColumns.Add(new ResultInterpretationMatrixClauseColumnDescription { Id = 8, IdMatrixSource = 9, PositiveThreasholdValue = new ThreasholdValueDescription { Id = 10, ThreasholdValue = 35.5 } });
            var first = new MethodicDescription { Id = 1, Name1 = "Flu", Status = E_MethodicStatus.Active };
            first.Matrixes.Add(matrix);
            // A calculation file set: a wrapper entry, then a zip holding the files.
            byte[] files = Zip(E("wrapper", null), E("files", Zip(E("calc.dll", new byte[] { 1, 2, 3 }))));
            var package = new List<KeyValuePair<string, byte[]>>
            {
                E("PackageInfo", Xml(new PackageInfo { Methodics = { new PackageMethodicInfo { Id = 1, DeviceModelName = "Stand-in PCR" } } })),
                E("Methodics", null),
                E("Methodics\\1", Xml(first)),
                E("Methodics\\2", secondMethodic),
                E("Biomaterials", Xml(new List<BiomaterialDescription> { new BiomaterialDescription { Id = 3, SystemType = BiomaterialSystemType.Simple } })),
                E("MethodicGroups", new byte[0])
            };
            foreach (string name in new[] { "EnumerableValues", "FilterFunctions", "MethodicCmptGroups", "AnalisysTemplates", "MatrixAutoFillFunctions" })
                package.Add(E(name, new byte[0]));
            package.Add(E("CalculationFunctionFiles", null));
            package.Add(E("CalculationFunctionFiles\\1", files));
            foreach (string name in new[] { "PrintTemplateFiles", "AnalisysTemplateFiles", "MatrixAutoFillFiles", "FilterFunctionFiles" })
                package.Add(E(name, new byte[0]));
            return package;
        }

        private static MethodicPackage Read(IEnumerable<KeyValuePair<string, byte[]>> entries)
        {
            using (var stream = new MemoryStream(Zip(entries.ToArray())))
            {
                return MethodicPackageReader.Read(stream);
            }
        }

        [Fact]
        public void Package_is_read_in_section_order_with_the_entry_CRC_as_version()
        {
            byte[] second = Xml(new MethodicDescription { Id = 2, Name1 = "HIV", IdFilterFunction = 4 });
            var package = Read(Package(second));

            Assert.Equal(new long[] { 1, 2 }, package.Methodics.Select(o => o.Id));
            var crc = new Crc32();
            crc.Update(second);
            Assert.Equal(crc.Value, package.Methodics[1].Version);
            var clause = package.Methodics[0].Matrixes.Single().ClauseColumns.Single();
            Assert.Equal(35.5, clause.PositiveThreasholdValue.ThreasholdValue);
            Assert.Null(clause.NegativeThreasholdValue);
            Assert.Equal("Stand-in PCR", package.PackageInfo.Methodics.Single().DeviceModelName);
            Assert.Equal(BiomaterialSystemType.Simple, package.Biomaterials.Single().SystemType);
            Assert.Empty(package.MethodicGroups);
            var file = package.Files.Single();
            Assert.Equal(new object[] { "CalculationFunctionFiles", "1", "calc.dll" }, new object[] { file.Section, file.Item, file.Name });
            Assert.Equal(new byte[] { 1, 2, 3 }, file.Content);
        }

        [Fact]
        public void Broken_methodic_entry_throws_the_serializer_error_that_the_import_reports()
        {
            var package = Package(Encoding.UTF8.GetBytes("<MethodicDescription><Id>two</Id>"));

            Assert.Throws<InvalidOperationException>(() => Read(package));
        }

        [Fact]
        public void Missing_section_is_an_invalid_structure()
        {
            var package = Package(Xml(new MethodicDescription { Id = 2 }));
            package.RemoveAll(o => o.Key == "MethodicGroups");

            var error = Assert.Throws<InvalidDataException>(() => Read(package));
            Assert.Contains("MethodicGroups", error.Message);
        }
    }

    public class DeviceModelManagerTests
    {
        [Fact]
        public void Finds_the_stand_in_driver_in_a_filled_Drivers_folder_and_nothing_in_an_empty_one()
        {
            string drivers = Path.Combine(Path.GetTempPath(), "rotor-drivers-" + Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(drivers);
                Assert.Empty(new PluginLoader(drivers).GetAllTypes<IRotorDeviceModel>());

                string model = Directory.CreateDirectory(Path.Combine(drivers, "StandInPcr")).FullName;
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceDriver.dll"), Path.Combine(model, "DeviceDriver.dll"));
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

    [Collection("Database")]
    public class DataBaseHelperTests
    {
        private static T Saved<T>(T entity) where T : EntityBase<T>, new()
        {
            entity.Save();
            return entity;
        }

        private static DeviceTask Task(string name)
        {
            return Saved(new DeviceTask { Name = name, CreatedOn = DateTime.Now, ModifiedOn = DateTime.Now, CreatedBy = "t", ModifiedBy = "t" });
        }

        [Fact]
        public void DeleteDeviceTask_removes_the_rows_of_the_task_and_keeps_its_orders_and_other_tasks()
        {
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
                repeat = Saved(new ReagentRepeat());
                Saved(new DeviceTaskMethodicPosition { IdTaskMethodic = analysis.Id, PositionNum = 1, IdReagentRepeat = repeat.Id });
                Saved(new DeviceTaskMethodicPosition { IdTaskMethodic = otherAnalysis.Id, PositionNum = 1 });
                order = Saved(new SampleOrder { IdTaskMethodic = analysis.Id, CreatedOn = DateTime.Now, ModifiedOn = DateTime.Now, CreatedBy = "t", ModifiedBy = "t" });
                result = Saved(new SampleResult { IdOrder = order.Id, IdTask = task.Id, IdTaskMethodic = analysis.Id, CreatedOn = DateTime.Now, ModifiedOn = DateTime.Now, CreatedBy = "t", ModifiedBy = "t" });
                otherResult = Saved(new SampleResult { IdOrder = order.Id, IdTask = other.Id, IdTaskMethodic = otherAnalysis.Id, CreatedOn = DateTime.Now, ModifiedOn = DateTime.Now, CreatedBy = "t", ModifiedBy = "t" });
                Saved(new SampleResultSet { IdResult = result.Id });
                runResult = Saved(new RunResult { IdTask = task.Id, IdTaskMethodic = analysis.Id });
                Saved(new RunResultSet { IdResult = runResult.Id });
                Saved(new ResultFunctionParameterValue { IdDeviceTaskMethodic = analysis.Id, ResultFunctionParameterName = "Ct" });
                Saved(new CalibrationTaskMethodic { IdTaskMethodic = analysis.Id });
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
            Assert.Null(SampleOrder.SingleOrDefault(o => o.Id == orderId).IdTaskMethodic);
            Assert.True(DeviceTaskMethodicPosition.Exists(o => o.IdTaskMethodic == oa));
            Assert.True(SampleResult.Exists(o => o.Id == or));
        }
    }
}
