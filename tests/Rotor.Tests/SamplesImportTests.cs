/*
 * Round-trips samples through SamplesImport. WriteSamplesInfo writes them to a file, and
 * ReadNewSamplesEx reads them back as new samples with their orders. Semicolon-separated rows
 * written by hand are read the same way. Each instance puts a fresh SampleImportSchema into
 * Settings and saves a biomaterial whose name the rows refer to. The random tag keeps methodic
 * codes and sample numbers unique. Import errors go to UnknownException.ExceptionLogger, which one
 * test swaps for a list and restores afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CommonLib;
using DataAccess.Entities;
using Rotor.Helpers;
using Rotor.Process.Registration;
using Xunit;

namespace Rotor.Tests
{
    [Collection("Database")]
    public class SamplesImportTests
    {
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 10);
        private readonly Biomaterial biomaterial;

        public SamplesImportTests(DatabaseFixture fixture)
        {
            // As App does at start when no schema is saved yet.
            var settings = typeof(SampleImportSchema).Assembly.GetType("Rotor.Properties.Settings", true);
            // Settings is reached by reflection, and the schema set here stays in effect for later
            // tests in the process.
            settings.GetProperty("SampleImportSchema").SetValue(settings.GetProperty("Default").GetValue(null), new SampleImportSchema());
            biomaterial = new Biomaterial { Name = "Blood " + tag, Designation = "B" };
            biomaterial.Save();
        }

        private Methodic NewMethodic(string code)
        {
            var methodic = new Methodic { Name = code, ShortName = code, Code = code, Status = 1 };
            methodic.Save();
            return methodic;
        }

        private Sample_Patient NewSample(string number, params Methodic[] methodics)
        {
            var sample = new Sample_Patient { Prefix = "P", Number = number, Suffix = "S", Biomaterial = biomaterial, SamplingDate = DateTime.Today };
            sample.Save();
            foreach (var methodic in methodics)
                new SampleOrder { Sample = sample, Methodic = methodic }.Save();
            // The sample is reloaded from the database, so the writer gets the row as stored.
            return Sample_Patient.Find(o => o.Id == sample.Id).Single();
        }

        [Fact]
        public void WrittenSamplesAreReadBackAsNewSamplesWithTheirOrders()
        {
            var glu = NewMethodic("G" + tag);
            var alt = NewMethodic("A" + tag);
            var samples = new[] { NewSample("1" + tag, glu, alt), NewSample("2" + tag, alt) };
            string file = Path.GetTempFileName();
            try
            {
                SamplesImport<Sample_Patient>.WriteSamplesInfo(file, samples);
                var read = SamplesImport<Sample_Patient>.ReadNewSamplesEx(file);

                Assert.Equal(2, read.Count);
                for (int i = 0; i < 2; i++)
                {
                    // The read samples are unsaved and match the written ones only by prefix,
                    // number, suffix and biomaterial.
                    Assert.True(read[i].IsNew());
                    Assert.Equal(new[] { "P", samples[i].Number, "S" }, new[] { read[i].Prefix, read[i].Number, read[i].Suffix });
                    Assert.Equal(biomaterial.Id, read[i].IdBiomaterial);
                    Assert.True(read[i].OrdersInitiated);
                }
                // OrderBy on a bool puts false first, so alt comes before glu whatever order the
                // import gives.
                Assert.Equal(new[] { alt.Id, glu.Id }, read[0].Orders.Select(o => o.MethodicId).OrderBy(o => o == glu.Id));
                Assert.Equal(new[] { alt.Code }, read[1].Orders.Select(o => o.Code));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void RowWithoutRegistrationDateIsASampleRegisteredNow()
        {
            var glu = NewMethodic("G" + tag);
            string file = Path.GetTempFileName();
            try
            {
                // The row names the biomaterial by name and the methodic by code followed by #,
                // and leaves the registration date empty.
                File.WriteAllText(file, "header\r\nP;8" + tag + ";S;;;;" + biomaterial.Name + ";;;" + glu.Code + "#;;\r\n", Encoding.Default);
                var read = SamplesImport<Sample_Patient>.ReadNewSamplesEx(file).Single();

                // Only the date part is compared, so the time of day the test runs does not
                // matter.
                Assert.Equal(DateTime.Today, read.CreatedOn.Date);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void UnknownMethodicCodeStopsTheImport()
        {
            string file = Path.GetTempFileName();
            var logged = new List<Exception>();
            // The global logger is swapped and restored in finally, so later tests log as usual.
            var logger = UnknownException.ExceptionLogger;
            UnknownException.ExceptionLogger = new ListLogger(logged);
            try
            {
                File.WriteAllText(file, "header\r\nP;9" + tag + ";S;;;;" + biomaterial.Name + ";;;X" + tag + "#;;\r\n", Encoding.Default);
                // The import reports ImportErrorMessage in a message box, which Mono cannot open.
                Record.Exception(() => SamplesImport<Sample_Patient>.ReadNewSamplesEx(file));
                Assert.Contains(logged, e => e is InvalidDataException && e.Message.Contains("X" + tag));
            }
            finally
            {
                UnknownException.ExceptionLogger = logger;
                File.Delete(file);
            }
        }

        /// <summary>
        /// Keeps only the exceptions passed to Log, and drops string messages.
        /// </summary>
        private class ListLogger : ISimpleLogger
        {
            private readonly List<Exception> list;
            public ListLogger(List<Exception> list) { this.list = list; }
            public void Log(Exception contents) { list.Add(contents); }
            public void Log(Exception contents, LogLevel level) { list.Add(contents); }
            public void Log(string contents) { }
            public void Warning(string contents) { }
            public void Error(string contents) { }
            public void Information(string contents) { }
            public void Debug(string contents) { }
        }
    }
}
