/*
 * Packs device tasks into a zip file with one XML entry describing each task, its analyses and
 * their positions, plus, optionally, each task's run files under a folder named by the task's
 * index in the list. Import reads that entry back and rebuilds the rows. Both directions start
 * from file dialogs and show failures in message boxes instead of throwing. On import, a task
 * already present with the same model, creation time and comment is counted as burned and skipped;
 * any other task has its methodics checked, its rows saved, and the run files with its index
 * unpacked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ControlLibrary.Popups.EditBoxes;
using DataAccess.Entities;
using DeviceHighDriverLib.Helpers;
using ICSharpCode.SharpZipLib.Zip;

namespace Rotor.Helpers
{
    /// <summary>
    /// Moves device tasks between installations: a zip file (password optional) holds the tasks with their analyses
    /// and positions by the package ids of methodics, reagents and mixes, the samples by their identifiers and, with
    /// the technical data, the run files of each task.
    /// </summary>
    public static class DeviceTaskExportImport
    {
        private const string FileExtension = "rtsk";
        /// <summary>
        /// This is the only XML entry in the archive. Import fails without it, and its encryption
        /// flag alone decides whether a password is asked for.
        /// </summary>
        private const string TasksEntry = "DeviceTasks.xml";

        public class ExportedTasks
        {
            /// <summary>
            /// Holds the Version of the DBVersion row with the highest Id at export, or empty when
            /// there is none. Import compares it as text with the current value.
            /// </summary>
            public string DBVersion { get; set; }
            public List<ExportedTask> Tasks { get; set; }
        }

        public class ExportedTask
        {
            public string Name { get; set; }
            public string Comment { get; set; }
            public string DeviceModel { get; set; }
            public string Device { get; set; }
            public long IdCompatibility { get; set; }
            public int RotorIndex { get; set; }
            public int Status { get; set; }
            public int Orientation { get; set; }
            public DateTime? LaunchDate { get; set; }
            public DateTime CreatedOn { get; set; }
            public List<ExportedTaskMethodic> Methodics { get; set; }
        }

        public class ExportedTaskMethodic
        {
            /// <summary>
            /// This is a raw id. Import needs a methodic with the same id and compares
            /// MethodicVersion with that methodic's Version.
            /// </summary>
            public long IdMethodic { get; set; }
            public long MethodicVersion { get; set; }
            public string Serie { get; set; }
            public int Status { get; set; }
            public string Color { get; set; }
            public string ReagentsState { get; set; }
            public string ErrorMessage { get; set; }
            public List<ExportedPosition> Positions { get; set; }
        }

        public class ExportedPosition
        {
            public int PositionNum { get; set; }
            public int PositionOrder { get; set; }
            public int RowIndex { get; set; }
            public int ColumnIndex { get; set; }
            public string Color { get; set; }
            /// <summary>
            /// Reagent repeats are not carried over. Only the reagent id is kept, and import
            /// creates a fresh ReagentRepeat for it.
            /// </summary>
            public long? IdReagent { get; set; }
            public long? IdReactionMix { get; set; }
            /// <summary>
            /// The sample is identified by prefix, number and suffix. A null SampleNumber means the
            /// position has no sample.
            /// </summary>
            public string SamplePrefix { get; set; }
            public string SampleNumber { get; set; }
            public string SampleSuffix { get; set; }
            public string Biomaterial { get; set; }
            public DateTime SamplingDate { get; set; }
        }

        public static void ExportDeviceTasks(IEnumerable<DeviceTask> tasks, bool withTechData)
        {
            var list = tasks == null ? new List<DeviceTask>() : tasks.ToList();
            if (list.Count == 0)
                return;
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                DefaultExt = FileExtension,
                Filter = string.Format(DeviceTaskExportImportRes.TaskFilesFilterText, FileExtension)
            };
            if (dialog.ShowDialog() != true)
                return;
            string password = null;
            // Declining leaves the password null. An empty entry also gives an unencrypted
            // archive, because WriteTasks sets a password only when it is non-empty.
            if (Shugar.YesNoConfirm(DeviceTaskExportImportRes.ConfirmSetArchivePasswordMessage))
                password = EditBoxBase<EditBoxView>.ShowWithTitle(DeviceTaskExportImportRes.EnterPasswordLabelText, EditBoxMode.NoValidation);
            try
            {
                // Any failure, including one partway through writing, is shown to the user. The
                // partly written file is left on disk.
                WriteTasks(dialog.FileName, list, withTechData, password);
            }
            catch (Exception ex)
            {
                Shugar.ShowErrorMessage(string.Format(DeviceTaskExportImportRes.ErrorExportDeviceTasksMessage, ex.Message));
            }
        }

        public static void ImportDeviceTasks()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                DefaultExt = FileExtension,
                Filter = string.Format(DeviceTaskExportImportRes.TaskFilesFilterText, FileExtension)
            };
            if (dialog.ShowDialog() != true)
                return;
            try
            {
                string password = null;
                // A password is asked for only when the tasks entry is encrypted. A file without
                // that entry counts as unencrypted, and ReadTasks then throws.
                if (IsPassworded(dialog.FileName))
                {
                    password = EditBoxBase<EditBoxView>.ShowWithTitle(DeviceTaskExportImportRes.EnterPasswordLabelText, EditBoxMode.NoValidation);
                    if (password == null)
                    {
                        Shugar.ShowInfoMessage(DeviceTaskExportImportRes.ImportWasCanceledByUserMessage);
                        return;
                    }
                }
                int burned;
                int imported = ReadTasks(dialog.FileName, password, out burned);
                Shugar.ShowInfoMessage(string.Join(System.Environment.NewLine, DeviceTaskExportImportRes.ImportCompleteMessage,
                    string.Format(DeviceTaskExportImportRes.ImportedNewTasks, imported),
                    string.Format(DeviceTaskExportImportRes.ImportedBurnedTasks, burned)));
            }
            catch (Exception ex)
            {
                Shugar.ShowErrorMessage(string.Format(DeviceTaskExportImportRes.ErrorImportDeviceTasksMessage, ex.Message));
            }
            // The task list is refreshed after success and after an error alike. It is not
            // refreshed when the password prompt is cancelled, because that path returns early.
            App.EventsManager.RefreshTaskList();
        }

        private static void WriteTasks(string fileName, IEnumerable<DeviceTask> tasks, bool withTechData, string password)
        {
            var taskList = tasks.ToList();
            // The whole document is built before the file is created, so a failing conversion
            // leaves no file behind.
            var data = new ExportedTasks { DBVersion = CurrentDBVersion(), Tasks = taskList.Select(ToExported).ToList() };
            using (var zip = new ZipOutputStream(File.Create(fileName)))
            {
                if (!string.IsNullOrEmpty(password))
                    zip.Password = password;
                zip.PutNextEntry(new ZipEntry(TasksEntry));
                new XmlSerializer(typeof(ExportedTasks)).Serialize(zip, data);
                zip.CloseEntry();
                if (!withTechData)
                    return;
                for (int i = 0; i < taskList.Count; i++)
                {
                    string folder = DeviceTaskManager.GetTaskFolder(taskList[i]);
                    // A task without a folder adds no files but keeps its index, so later tasks
                    // still line up with their order in the XML.
                    if (!Directory.Exists(folder))
                        continue;
                    foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                    {
                        // Entries are named by the task's index and the file path relative to the
                        // task folder, with forward slashes. For example, "C:\T\run\a.dat" of the
                        // second task, whose folder is "C:\T", becomes "1/run/a.dat".
                        zip.PutNextEntry(new ZipEntry(i + "/" + file.Substring(folder.Length).TrimStart('\\', '/').Replace('\\', '/')));
                        using (var input = File.OpenRead(file))
                            input.CopyTo(zip);
                        zip.CloseEntry();
                    }
                }
            }
        }

        /// <summary>
        /// Stores the tasks of the file that are not there yet (burned: already imported) and returns how many were
        /// new. A task whose device model or methodic is unknown stops the import; differences in the database or
        /// methodic versions go on only when the user agrees.
        /// </summary>
        private static int ReadTasks(string fileName, string password, out int burned)
        {
            burned = 0;
            int imported = 0;
            using (var zip = new ZipFile(fileName))
            {
                // The password must be set before any entry is read so that encrypted entries can
                // be opened. For an unencrypted archive it stays null.
                zip.Password = password;
                var entry = zip.GetEntry(TasksEntry);
                if (entry == null)
                    throw new DeviceTaskImportException(TasksEntry);
                ExportedTasks data;
                using (var stream = zip.GetInputStream(entry))
                    data = (ExportedTasks)new XmlSerializer(typeof(ExportedTasks)).Deserialize(stream);

                // Versions are compared as plain strings, so any difference, an empty one
                // included, asks the user. Declining cancels the whole import.
                if (data.DBVersion != CurrentDBVersion() && !Shugar.YesNoConfirm(DeviceTaskExportImportRes.DBVersionNotEqualConfirmMessage))
                    throw new DeviceTaskImportException(DeviceTaskExportImportRes.ImportWasCanceledByUserMessage);

                for (int i = 0; i < data.Tasks.Count; i++)
                {
                    var t = data.Tasks[i];
                    // Models are matched by name. A missing or unknown name stops the import at
                    // this task, and tasks already imported from the file are not undone here.
                    var model = string.IsNullOrEmpty(t.DeviceModel) ? null : DeviceModel.SingleOrDefault(o => o.Name == t.DeviceModel);
                    if (model == null)
                        throw new DeviceTaskImportException(DeviceTaskExportImportRes.NotHaveDeviceModelErrorMessage);
                    long idModel = model.Id;
                    DateTime createdOn = t.CreatedOn;
                    // Only model id, creation time and comment decide a duplicate; name and device
                    // are not compared. A duplicate is counted as burned, and its run files are
                    // not unpacked.
                    if (DeviceTask.Exists(o => o.IdDeviceModel == idModel && o.CreatedOn == createdOn && o.Comment == t.Comment))
                    {
                        burned++;
                        continue;
                    }
                    // The checks run before Import, so a failed check saves nothing for this task.
                    CheckMethodics(t, model);
                    var task = Import(t, model);
                    // The index i ties the task to its run-file folder in the archive, so it must
                    // count every task, skipped ones included.
                    ExtractTechData(zip, i, DeviceTaskManager.GetTaskFolder(task));
                    imported++;
                }
            }
            return imported;
        }

        private static bool IsPassworded(string fileName)
        {
            using (var zip = new ZipFile(fileName))
            {
                var entry = zip.GetEntry(TasksEntry);
                return entry != null && entry.IsCrypted;
            }
        }

        private static string CurrentDBVersion()
        {
            // All rows are loaded and the one with the highest Id wins, which need not be the
            // highest version text.
            var last = DBVersion.All().ToList().OrderBy(o => o.Id).LastOrDefault();
            return last == null ? "" : last.Version;
        }

        /// <summary>
        /// Device model and device are stored by name, series by text, and samples by prefix,
        /// number and suffix. Methodic, reaction mix and reagent are stored as raw ids, so those
        /// ids must mean the same rows on the importing installation.
        /// </summary>
        private static ExportedTask ToExported(DeviceTask task)
        {
            return new ExportedTask
            {
                Name = task.Name,
                Comment = task.Comment,
                DeviceModel = task.DeviceModel == null ? null : task.DeviceModel.Name,
                Device = task.Device == null ? null : task.Device.Name,
                IdCompatibility = task.IdCompatibility,
                RotorIndex = task.RotorIndex,
                Status = task.Status,
                Orientation = task.Orientation,
                LaunchDate = task.LaunchDate,
                CreatedOn = task.CreatedOn,
                Methodics = task.DeviceTaskMethodics.Select(dtm => new ExportedTaskMethodic
                {
                    IdMethodic = dtm.IdMethodic,
                    MethodicVersion = dtm.Methodic.Version,
                    Serie = dtm.Serie == null ? null : dtm.Serie.Serie,
                    Status = dtm.Status,
                    Color = dtm.Color,
                    ReagentsState = dtm.ReagentsState,
                    ErrorMessage = dtm.ErrorMessage,
                    Positions = dtm.DeviceTaskMethodicPositions.Select(p => new ExportedPosition
                    {
                        PositionNum = p.PositionNum,
                        PositionOrder = p.PositionOrder,
                        RowIndex = p.RowIndex,
                        ColumnIndex = p.ColumnIndex,
                        Color = p.Color,
                        IdReactionMix = p.IdReactionMix,
                        IdReagent = p.ReagentRepeat == null ? (long?)null : p.ReagentRepeat.IdReagent,
                        SamplePrefix = p.Sample == null ? null : p.Sample.Prefix,
                        SampleNumber = p.Sample == null ? null : p.Sample.Number,
                        SampleSuffix = p.Sample == null ? null : p.Sample.Suffix,
                        Biomaterial = p.Sample == null || p.Sample.Biomaterial == null ? null : p.Sample.Biomaterial.Name,
                        SamplingDate = p.Sample == null ? DateTime.MinValue : p.Sample.SamplingDate
                    }).ToList()
                }).ToList()
            };
        }

        private static void CheckMethodics(ExportedTask t, DeviceModel model)
        {
            // An id with no MethodicCompatibility row asks the user. If the user agrees, import
            // goes on and the id is still stored on the new task.
            long idCompatibility = t.IdCompatibility;
            if (!MethodicCompatibility.Exists(o => o.Id == idCompatibility)
                && !Shugar.YesNoConfirm(string.Format(DeviceTaskExportImportRes.NotHaveMethodicCompatibilityErrorMessage, model.Name)))
                throw new DeviceTaskImportException(DeviceTaskExportImportRes.ImportWasCanceledByUserMessage);
            foreach (var m in t.Methodics)
            {
                long id = m.IdMethodic;
                // Every methodic must exist by id. A version mismatch only asks, and declining
                // cancels the whole import, not just this task.
                var methodic = Methodic.SingleOrDefault(o => o.Id == id);
                if (methodic == null)
                    throw new DeviceTaskImportException(DeviceTaskExportImportRes.NotHaveMethodicErrorMessage);
                if (methodic.Version != m.MethodicVersion && !Shugar.YesNoConfirm(DeviceTaskExportImportRes.MethodicCRCNotEqualConfirmMessage))
                    throw new DeviceTaskImportException(DeviceTaskExportImportRes.ImportWasCanceledByUserMessage);
            }
        }

        private static DeviceTask Import(ExportedTask t, DeviceModel model)
        {
            // An empty or unknown device name leaves the task without a device instead of failing.
            var device = string.IsNullOrEmpty(t.Device) ? null : Device.SingleOrDefault(o => o.Name == t.Device);
            var task = new DeviceTask
            {
                Name = t.Name, Comment = t.Comment, IdDeviceModel = model.Id, IdDevice = device == null ? (long?)null : device.Id,
                IdCompatibility = t.IdCompatibility, RotorIndex = t.RotorIndex, Status = t.Status, Orientation = t.Orientation,
                LaunchDate = t.LaunchDate, CreatedOn = t.CreatedOn
            };
            // The task is saved first because the analyses need its Id. Each analysis is likewise
            // saved before its positions.
            task.Save();
            foreach (var m in t.Methodics)
            {
                long idMethodic = m.IdMethodic;
                var serie = string.IsNullOrEmpty(m.Serie) ? null : ReagentSerie.SingleOrDefault(o => o.IdMethodic == idMethodic && o.Serie == m.Serie);
                var dtm = new DeviceTaskMethodic
                {
                    IdTask = task.Id, IdMethodic = idMethodic, IdSerie = serie == null ? (long?)null : serie.Id, Status = m.Status,
                    Color = m.Color, ReagentsState = m.ReagentsState, ErrorMessage = m.ErrorMessage
                };
                dtm.Save();
                foreach (var p in m.Positions)
                {
                    long? idRepeat = null;
                    if (p.IdReagent != null)
                    {
                        // Each position with a reagent gets its own new repeat row, even when
                        // several positions share one reagent.
                        var repeat = new ReagentRepeat { IdReagent = p.IdReagent.Value };
                        repeat.Save();
                        idRepeat = repeat.Id;
                    }
                    var sample = p.SampleNumber == null ? null : FindOrCreateSample(p, idMethodic, dtm.Id);
                    new DeviceTaskMethodicPosition
                    {
                        IdTaskMethodic = dtm.Id, PositionNum = p.PositionNum, PositionOrder = p.PositionOrder, RowIndex = p.RowIndex,
                        ColumnIndex = p.ColumnIndex, Color = p.Color, IdReactionMix = p.IdReactionMix, IdReagentRepeat = idRepeat,
                        IdSample = sample == null ? (long?)null : sample.Id
                    }.Save();
                }
            }
            return task;
        }

        /// <summary>
        /// The newest sample with the identifier (a new one when there is none) with its order of the methodic, linked
        /// to the imported analysis.
        /// </summary>
        private static Sample FindOrCreateSample(ExportedPosition p, long idMethodic, long idTaskMethodic)
        {
            // A null prefix or suffix becomes an empty string so the search compares like with
            // like. The number is used as it is.
            string prefix = p.SamplePrefix ?? "", number = p.SampleNumber, suffix = p.SampleSuffix ?? "";
            // Several samples may share an identifier; the one created last is taken.
            var sample = Sample.Find(o => o.Prefix == prefix && o.Number == number && o.Suffix == suffix).OrderBy(o => o.CreatedOn).LastOrDefault();
            if (sample == null)
            {
                // The biomaterial and sampling date from the file are used only when a new sample
                // is made; an existing sample keeps its own. An unknown biomaterial name leaves it
                // unset.
                var biomaterial = p.Biomaterial == null ? null : Biomaterial.SingleOrDefault(o => o.Name == p.Biomaterial);
                sample = new Sample { Prefix = prefix, Number = number, Suffix = suffix, SamplingDate = p.SamplingDate };
                if (biomaterial != null)
                    sample.Biomaterial = biomaterial;
                sample.Save();
            }
            long idSample = sample.Id;
            // An order for this methodic that no analysis holds yet is reused; otherwise a new one
            // is made. Either way it is then tied to the imported analysis, so importing the same
            // sample again makes another order.
            var order = SampleOrder.Find(o => o.IdSample == idSample && o.IdMethodic == idMethodic).FirstOrDefault(o => o.IdTaskMethodic == null)
                ?? new SampleOrder { IdSample = idSample, IdMethodic = idMethodic };
            order.IdTaskMethodic = idTaskMethodic;
            order.Save();
            return sample;
        }

        private static void ExtractTechData(ZipFile zip, int index, string folder)
        {
            // The trailing slash keeps index 1 from also matching the entries of tasks 10 to 19.
            string prefix = index + "/";
            foreach (ZipEntry entry in zip)
            {
                if (!entry.IsFile || !entry.Name.StartsWith(prefix))
                    continue;
                // Each file keeps its relative path under the new task's folder, with zip slashes
                // turned into the local separator. A file already at that path is overwritten.
                string target = Path.Combine(folder, entry.Name.Substring(prefix.Length).Replace('/', Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                using (var input = zip.GetInputStream(entry))
                using (var output = File.Create(target))
                    input.CopyTo(output);
            }
        }
    }
}
