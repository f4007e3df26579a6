/*
 * Manages the selected methodics in the administrator's list: it sets their print templates,
 * changes their activation status and deletes them, and it imports methodic packages from a local
 * zip file or from a configured remote zip. Both import paths first compare the CRC of each
 * archive entry with the PackageDescription file saved by the last import. They drop entries that
 * have not changed and methodics for device models that have no working device, then write what
 * remains into a temporary zip with a fixed section order. ImportMethodicsFromPreparedFile reads
 * that zip section by section: it saves the shared reference tables, extracts the function and
 * template files, and hands each new or changed methodic to ImportMethodic. ImportMethodic
 * replaces the methodic's child rows and may recalculate running tasks. The new CRCs are written
 * back only after an import succeeds, and entries skipped for lack of an import password are
 * stored with CRC 0 so they are offered again.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Serialization;

using Wintellect.PowerCollections;

using CommonLib;
using ControlLibrary.Popups;
using ControlLibrary.Popups.MessageBox;
using DataAccess.Entities;
using DataAccess.Providers;
using Rotor.ViewModel;
using Rotor.Reports;
using Rotor.Helpers;
using Rotor.Process.Admin.Localization;


using SubSonic.DataProviders;
using SubSonic.Query;
using SubSonic.Linq.Structure;

using fyiReporting.RdlDesign;
using DataAccess.Enums;
using DeviceHighDriverLib;

using MyDownloader.Core;
using MyDownloader.Extension.Zip;

using ICSharpCode.SharpZipLib.Zip;
using DeviceHighDriverLib.Helpers;
using MethodicDescriptionLib;

namespace Rotor.Process.Admin.ViewModel
{
    public partial class vmMethodicList :
        vmEntityListBase<Methodic, Admin.View.viewMethodicList, ItemsProvider<Methodic>>
    {
        /// <summary>
        /// Values of PrintTemplateStyle. 0 points each selected methodic at its own
        /// "&lt;Id&gt;.rdlc" file, 1 clears the path so the default blank is used, and 2 lets the
        /// user pick a file. The setter stores any other value but does nothing with it.
        /// </summary>
        private const int PrintTemplateStyleMethodic = 0;
        private const int PrintTemplateStyleDefault = 1;
        private const int PrintTemplateStyleOwn = 2;
        /// <summary>
        /// Report file that EditPrintTemplate opens through ReportsManager.GetReportPath when the
        /// selected methodic has no template path of its own.
        /// </summary>
        private const string DefaultBlankName = "DefaultResultsBlank.rdlc";

        /// <summary>
        /// Backing value for PrintTemplateStyle. It starts at the methodic style, so setting 0
        /// before any other value does nothing, because the setter returns early when the value is
        /// unchanged.
        /// </summary>
        private int printTemplateStyle = PrintTemplateStyleMethodic;
        /// <summary>
        /// Set before a download starts and cleared by DownloadArchiveEnding; DownloadEntry loops
        /// until it turns false. It is volatile so each pass of that loop reads the current value
        /// instead of one the compiler or JIT could keep cached.
        /// </summary>
        private volatile bool isWaiting;
        // Entries of the last prepared import that were not loaded (no import password); not recorded as loaded.
        private readonly HashSet<string> skippedEntries = new HashSet<string>();

        /// <summary>
        /// Creates the HTTP/FTP protocol extension once, when the class is first used; the instance
        /// is not kept in any field.
        /// </summary>
        static vmMethodicList()
        {
            var proto = new MyDownloader.Extension.Protocols.HttpFtpProtocolExtension();
        }

        public vmMethodicList()
            : base()
        {
            // Sets the list caption and hooks OnClose, so closing the list checks whether any
            // Active or Blocked methodic remains.
            DisplayName = Localization.MethodicListRes.MethodicsWord;
            this.RequestClose += OnClose;
        }

        #region PrintTemplate management

        /// <summary>
        /// Copies the chosen report file into ResultReportsPath under a new random base name with
        /// an .rdlc extension, overwriting any file of that name, and points every selected
        /// methodic at the copy. Example: if Path.GetRandomFileName gives "abcd1234.efg", the copy
        /// is "abcd1234.rdlc".
        /// </summary>
        public void ChooseBlank(string methodicFile)
        {
            // Each choice gets its own copy, so a file can later be deleted as soon as no methodic
            // refers to it, without affecting methodics that use another copy of the same source.
            string fileName = string.Format("{0}.rdlc", Path.GetFileNameWithoutExtension(Path.GetRandomFileName()));
            File.Copy(methodicFile, Path.Combine(Properties.Settings.Default.ResultReportsPath, fileName), true);

            // Collects the distinct previous template names for cleanup. A methodic's own
            // "<Id>.rdlc" (for Id 42, "42.rdlc") is excluded, so that file stays on disk even when
            // the methodic stops referring to it.
            List<string> prevTamplates = new List<string>();
            foreach(Methodic methodic in SelectedItems)
            {
                if (!string.IsNullOrEmpty(methodic.PrintTemplateFilePath) &&
                    !string.Format("{0}.rdlc", methodic.Id).Equals(methodic.PrintTemplateFilePath) &&
                    !prevTamplates.Contains(methodic.PrintTemplateFilePath))
                {
                    prevTamplates.Add(methodic.PrintTemplateFilePath);
                }
                methodic.PrintTemplateFilePath = fileName;
                methodic.Save();
            }
            // Cleanup runs after all saves, so the reference check in DeleteUnsuedBlank sees the
            // new assignments and keeps any file that a methodic outside the selection still uses.
            DeleteUnsuedBlank(prevTamplates);
            // Reloads the list from the database so the grid shows the saved template paths.
            Entities.Refresh();
        }//ChooseBlank()

        /// <summary>
        /// Deletes a listed template file from ResultReportsPath only if it exists and no Methodic
        /// row still refers to that name. Callers must save their new assignments first; otherwise
        /// the query still finds the old reference and the file is kept.
        /// </summary>
        private static void DeleteUnsuedBlank(IEnumerable<string> prevTamplates)
        {
            foreach(string prevTamplate in prevTamplates)
            {
                string tempFilePath = Path.Combine(Properties.Settings.Default.ResultReportsPath, prevTamplate);
                if(File.Exists(tempFilePath))
                {
                var tempFileName = prevTamplate;
                    //delete unused print template
                    if(Methodic.Find(o => o.PrintTemplateFilePath == tempFileName).Count == 0)
                    {
                        File.Delete(tempFilePath);
                    }
                }
            }
        }

        /// <summary>
        /// Applying a new value takes effect at once for all selected methodics. Setting the
        /// current value again is ignored, so picking the same style twice does not repeat the
        /// action. Value 2 runs the view's choose-blank command instead of changing anything here.
        /// </summary>
        public int PrintTemplateStyle
        {
            get
            {
                return printTemplateStyle;
            }
            set
            {
                if (printTemplateStyle == value) return;
                printTemplateStyle = value;
                switch (printTemplateStyle)
                {
                    case PrintTemplateStyleMethodic:
                        UseMethodicPrintTemplate();                            
                        return;
                    case PrintTemplateStyleDefault:
                        UseDefaultPrintTemplate();
                        return;
                    case PrintTemplateStyleOwn:
                        MainContent.ChooseBlankFileCmd.Command.Execute(null);
                        return;
                }
            }
        }//PrintTemplateStyle

        /// <summary>
        /// Opens the selected methodic's template file in the report designer as a modal dialog.
        /// Edits go into the file itself, so every methodic that refers to the same file name sees
        /// them. With an empty path, the shared default blank is opened after an information
        /// message. Any exception, including one from a null SelectedItem or a missing file, is
        /// shown in a message box and not rethrown.
        /// </summary>
        public void EditPrintTemplate()
        {
            try
            {
                bool isDefaultTemplate = string.IsNullOrEmpty(SelectedItem.PrintTemplateFilePath);
                string filePath = isDefaultTemplate
                    ? ReportsManager.GetReportPath(DefaultBlankName)
                    : Path.Combine(Properties.Settings.Default.ResultReportsPath, SelectedItem.PrintTemplateFilePath);
                if (isDefaultTemplate)
                {
                    MessageDialog.ShowInfo(MethodicListRes.ChangingDefaultPrintTemplate);
                }
                var designer = new RdlDesigner();
                designer.OpenFile(filePath);
                designer.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Rotor.Properties.Resources.WelcomeText, MessageBoxButton.OK, MessageBoxImage.Hand);
                new UnknownException(ex);
            }
        }

        /// <summary>
        /// Points each selected methodic at "&lt;Id&gt;.rdlc" in ResultReportsPath if that file
        /// exists, and otherwise clears its path so the default blank applies. Unlike the other two
        /// template methods, it collects every previous name, including the methodic's own file.
        /// The check in DeleteUnsuedBlank after the saves keeps that file, because the methodic
        /// refers to it again.
        /// </summary>
        public void UseMethodicPrintTemplate()
        {
            List<string> prevTamplates = new List<string>();
            foreach (Methodic methodic in SelectedItems)
            {
                string fileName = string.Format("{0}.rdlc", methodic.Id);
                string realPath = Path.Combine(Properties.Settings.Default.ResultReportsPath, fileName);
    
                if (!string.IsNullOrEmpty(methodic.PrintTemplateFilePath)
                    && !prevTamplates.Contains(methodic.PrintTemplateFilePath))
                {
                    prevTamplates.Add(methodic.PrintTemplateFilePath);
                }
                if (File.Exists(realPath))
                {
                    methodic.PrintTemplateFilePath = fileName; //Assign print template of methodic
                    methodic.Save();
                }
                else
                {
                    methodic.PrintTemplateFilePath = null; //No print template
                    methodic.Save();
                }
            }
            DeleteUnsuedBlank(prevTamplates);
            Entities.Refresh();
        }

        /// <summary>
        /// Clears the template path of each selected methodic; EditPrintTemplate treats an empty
        /// path as the default blank. Other template files that no methodic refers to any more are
        /// then deleted, while the methodics' own "&lt;Id&gt;.rdlc" files are kept.
        /// </summary>
        public void UseDefaultPrintTemplate()
        {
            List<string> prevTamplates = new List<string>();
            foreach (Methodic methodic in SelectedItems)
            {
                if (!string.IsNullOrEmpty(methodic.PrintTemplateFilePath)
                    && !string.Format("{0}.rdlc", methodic.Id).Equals(methodic.PrintTemplateFilePath) 
                    && !prevTamplates.Contains(methodic.PrintTemplateFilePath))
                {
                    prevTamplates.Add(methodic.PrintTemplateFilePath);
                }
                methodic.PrintTemplateFilePath = null; //Deassign print template
                methodic.Save();
            }
            DeleteUnsuedBlank(prevTamplates);
            Entities.Refresh();
        }
        #endregion

        #region Methodic Activation/Decativation

        /// <summary>
        /// True when at least one selected methodic is NotActive, the only status ActivateMethodic
        /// changes; false for an empty selection.
        /// </summary>
        public bool CanActivateMethodic()
        {
            if (SelectedItems.Count > 0)
                return SelectedItems.Any(o => o.Status == (int)DataAccess.Enums.MethodicStatus.NotActive);
            return false;
        }

        /// <summary>
        /// True when at least one selected methodic is Active or Blocked, the two statuses
        /// DeactivateMethodic changes; false for an empty selection.
        /// </summary>
        public bool CanDeactivateMethodic()
        {
            if (SelectedItems.Count > 0)
                return SelectedItems.Any(o => o.Status == (int)DataAccess.Enums.MethodicStatus.Active || o.Status == (int)DataAccess.Enums.MethodicStatus.Blocked);
            return false;
        }

        /// <summary>
        /// Deletion is always offered; DeleteMethodic asks for two confirmations instead.
        /// </summary>
        public bool CanDeleteMethodic()
        {
            return true;
        }

        /// <summary>
        /// Activates each selected NotActive methodic whose stored reaction-mix channels all belong
        /// to the channel list configured for its device model. Methodics with another status, and
        /// those that fail the channel check, are left unchanged, and a single information message
        /// is shown after the loop. A Deactivated methodic is not NotActive, so it is reported
        /// rather than activated.
        /// </summary>
        public void ActivateMethodic()
        {
            bool notActivated = false;
            foreach (Methodic methodic in SelectedItems)
            {
                if (methodic.Status != (int)DataAccess.Enums.MethodicStatus.NotActive)
                {
                    notActivated = true;
                    continue;
                }

                bool activateInformationIsEnough = true;
                {
                    // Finds the settings pair whose First is the device model name; its Second
                    // lists the channel names chosen for that model. A null or empty Second skips
                    // the check, so every mix passes.
                    var selectedChannels = Properties.Settings.Default.DeviceModelChannels.FirstOrDefault(o => o.First == methodic.DeviceModel.Name);
                    if (selectedChannels.Second != null && selectedChannels.Second.Count > 0)
                    {
                        foreach (var mix in methodic.ReactionMixes)
                        {
                            // Example: with selected channels {A, B}, a mix that uses A and C
                            // fails because C is not in the list, and the methodic stays
                            // NotActive.
                            if (mix.Channels.All(o => selectedChannels.Second.Any(x => x == o.Name)) == false)
                            {
                                notActivated = true;
                                activateInformationIsEnough = false;
                                break;
                            }
                        }
                    }
                }
                if (activateInformationIsEnough)
                {
                    // A methodic whose OldStatus is Blocked returns to Blocked instead of Active.
                    // SetMethodicStatus records that OldStatus when an import blocks a methodic
                    // that is NotActive.
                    if (methodic.OldStatus == (int)DataAccess.Enums.MethodicStatus.Blocked)
                        methodic.Status = (int)DataAccess.Enums.MethodicStatus.Blocked;
                    else
                        methodic.Status = (int)DataAccess.Enums.MethodicStatus.Active;
                    methodic.Save();
                }
            }
            if (notActivated == true)
                Shugar.ShowInfoMessage(MethodicListRes.SomeMethodicsNotActivatedMessage);
            Entities.Refresh();
        }
        /// <summary>
        /// Moves Active to NotActive and Blocked to Deactivated, saving the previous status in
        /// OldStatus in both cases. Any other status, including NotActive and Deactivated, is left
        /// unchanged, and a single information message is shown after the loop.
        /// </summary>
        public void DeactivateMethodic()
        {
            bool notDeactivated = false;
            foreach (Methodic methodic in SelectedItems)
            {
                switch (methodic.Status)
                {
                    case (int)DataAccess.Enums.MethodicStatus.Active:
                        methodic.OldStatus = methodic.Status;
                        methodic.Status = (int)DataAccess.Enums.MethodicStatus.NotActive;
                        methodic.Save();
                        break;
                    case (int)DataAccess.Enums.MethodicStatus.Blocked:
                        methodic.OldStatus = methodic.Status;
                        methodic.Status = (int)DataAccess.Enums.MethodicStatus.Deactivated;
                        methodic.Save();
                        break;
                    default:
                        notDeactivated = true;
                        break;
                }
            }
            if (notDeactivated == true)
                Shugar.ShowInfoMessage(MethodicListRes.SomeMethodicsNotDeactivatedMessage);
            Entities.Refresh();
        }
        #endregion

        #region Methodic Import/Export

        /// <summary>
        /// Runs only while the Methodic table is empty. It asks whether the package is to be loaded
        /// in English, stores the answer in settings and returns true. If the dialog is dismissed
        /// (a null answer), it returns false and the caller abandons the whole import. The progress
        /// bar is hidden while the dialog is open and shown again afterwards. Once methodics exist,
        /// the stored choice is reused without asking.
        /// </summary>
        private static bool TryToSelectMethodicLanguage(MethodicDescription methodic)
        {
            if (Methodic.All().Count() == 0)//Methodics database is empty
            {
                ProgressBarDialog.Hide();
                vmMethodicLanguageSelect vm = new vmMethodicLanguageSelect(methodic);
                PopupDialog.ShowMinimized(vm);
                if (vm.IsMethodicEnglish == null)
                    return false;
                // This setting decides every Name1/Name2, Value1/Value2 and similar choice in the
                // rest of the import, so it is saved before any entity is written.
                Properties.Settings.Default.IsMethodicEnglish = vm.IsMethodicEnglish.Value;
                Properties.Settings.Default.Save();

                ProgressBarDialog.Show();
            }
            return true;
        }

        /// <summary>
        /// Deserializes one T from the current stream position. For a ZipInputStream that position
        /// is the data of the entry just returned by GetNextEntry, so each call must come directly
        /// after the matching GetNextEntry.
        /// </summary>
        private static T PreLoadXml<T>(Stream archive)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            return (T)serializer.Deserialize(archive);
        }

        /// <summary>
        /// Reads a prepared package zip whose top-level sections must appear in a fixed order: an
        /// optional PackageInfo, then Methodics, seven reference lists and five file folders. A
        /// section out of place shows the invalid-structure error and returns false; reference
        /// tables already saved by then stay saved. The reference tables and files are written
        /// before any methodic, because ImportMethodic looks up the compatibility groups and
        /// analysis templates saved here. Returns true only if at least one methodic was imported
        /// without an exception. Exceptions are logged and reported, not rethrown.
        /// </summary>
        private bool ImportMethodicsFromPreparedFile(string methodicsFile)
        {
            try
            {
                ProgressBarDialog.Show();
                // Cleared for each import, so the CRC update in the callers marks only entries
                // skipped in this run.
                skippedEntries.Clear();

                using (FileStream outputArchive = new FileStream(methodicsFile, FileMode.Open, FileAccess.Read))
                {
                    using (ZipInputStream unzipStream = new ZipInputStream(outputArchive))
                    {
                        // Maps each methodic description to its existing row, or to null for a new
                        // methodic. An entry is added only when the methodic is new or its stored
                        // Version differs from the entry CRC.
                        var files = new Dictionary<MethodicDescription, Methodic>();
                        ZipEntry entry = unzipStream.GetNextEntry();

                        // The callers use PackageInfo for device filtering; here it is simply
                        // passed over.
                        if (entry != null && entry.Name == "PackageInfo")
                            entry = unzipStream.GetNextEntry();

                        #region Entries load
                        // Methodics arrive either as a folder of XML entries or as one entry that
                        // is itself a zip of them, and this test accepts both forms.
                        if (entry == null || (entry.Name != "Methodics" && Path.GetDirectoryName(entry.Name) != "Methodics"))
                        {
                            Shugar.ShowErrorMessage(MethodicListRes.InvalidFileStructureErrorMessage);
                            return false;
                        }

                        bool methodicsFolderChanged = false;

                        if (entry.IsDirectory)
                        {
                            // Reads methodic entries until the first entry outside the Methodics
                            // folder. That entry stays in entry and is the one checked as
                            // Biomaterials below.
                            while ((entry = unzipStream.GetNextEntry()) != null && Path.GetDirectoryName(entry.Name) == "Methodics")
                            {
                                var newMethodic = PreLoadXml<MethodicDescription>(unzipStream);
                                // Skips descriptions that deserialize to null and those whose Key
                                // matches no stored ImportPassword.DeployPassword; a methodic with
                                // an empty Key needs no password. Skipped names are recorded so
                                // their CRC is saved as 0 and they are offered again next time.
                                if (newMethodic == null || 
                                    !string.IsNullOrEmpty(newMethodic.Key) 
                                        && ImportPassword.Find(o => o.DeployPassword == newMethodic.Key).FirstOrDefault() == null)
                                {
                                    skippedEntries.Add(entry.Name);
                                    continue;
                                }
                                // The entry CRC serves as the methodic version: if the bytes are
                                // unchanged, the CRC equals the stored Version and the methodic is
                                // not imported again.
                                newMethodic.Version = entry.Crc;
                                
                                // The language question is asked at most once per import, on the
                                // first accepted methodic, and only while the table is still
                                // empty.
                                if (methodicsFolderChanged == false)
                                {
                                    if (TryToSelectMethodicLanguage(newMethodic) == false)
                                        return false;
                                    methodicsFolderChanged = true;
                                }
                                Methodic oldMethodic = Methodic.SingleOrDefault(o => o.Id == newMethodic.Id);
                                if (oldMethodic == null || oldMethodic.Version != entry.Crc)
                                    files.Add(newMethodic, oldMethodic);

                            }
                        }
                        else if (entry.Size > 0)
                        {
                            // IsStreamOwner = false stops the nested reader from closing the outer
                            // archive when it is disposed, because the outer archive must still be
                            // read for the following sections.
                            using (ZipInputStream methodicsUnzipStream = new ZipInputStream(unzipStream) { IsStreamOwner = false })
                            {
                                bool methodicsEntryChanged = false;
                                while ((entry = methodicsUnzipStream.GetNextEntry()) != null)
                                {
                                    var newMethodic = PreLoadXml<MethodicDescription>(methodicsUnzipStream);
                                    if (newMethodic == null ||
                                        !string.IsNullOrEmpty(newMethodic.Key)
                                            && ImportPassword.Find(o => o.DeployPassword == newMethodic.Key).FirstOrDefault() == null)
                                    {
                                        // In this form all methodics share the single Methodics
                                        // entry, so skipping any one of them marks the whole entry
                                        // to be offered again.
                                        skippedEntries.Add("Methodics");
                                        continue;
                                    }
                                    newMethodic.Version = entry.Crc;
                                    if (methodicsEntryChanged == false)
                                    {
                                        if (TryToSelectMethodicLanguage(newMethodic) == false)
                                            return false;
                                        methodicsEntryChanged = true;
                                    }
                                    Methodic oldMethodic = Methodic.SingleOrDefault(o => o.Id == newMethodic.Id);
                                    if (oldMethodic == null || oldMethodic.Version != entry.Crc)
                                        files.Add(newMethodic, oldMethodic);
                                }
                            }
                            // The nested reader reads only this entry's data, so the next section
                            // is fetched from the outer stream here.
                            entry = unzipStream.GetNextEntry();
                        }
                        else
                        {
                            // A Methodics entry with no data, as the callers write when no
                            // methodic is to be loaded, holds no methodics; the next section
                            // follows.
                            entry = unzipStream.GetNextEntry();
                        }



                        // Each reference section is one entry holding an XML list. A zero size
                        // gives an empty list without calling the deserializer.
                        if (entry == null || entry.Name != "Biomaterials")
                        {
                            Shugar.ShowErrorMessage(MethodicListRes.InvalidFileStructureErrorMessage);
                            return false;
                        }

                        List<BiomaterialDescription> biomaterials =
                            entry.Size == 0 ? new List<BiomaterialDescription>() : PreLoadXml<List<BiomaterialDescription>>(unzipStream);

                        entry = unzipStream.GetNextEntry();
                        if (entry == null || entry.Name != "MethodicGroups")
                        {
                            Shugar.ShowErrorMessage(MethodicListRes.InvalidFileStructureErrorMessage);
                            return false;
                        }
                        List<MethodicGroupDescription> methodicGroups =
                            entry.Size == 0 ? new List<MethodicGroupDescription>() : PreLoadXml<List<MethodicGroupDescription>>(unzipStream);

                        entry = unzipStream.GetNextEntry();
                        if (entry == null || entry.Name != "EnumerableValues")
                        {
                            Shugar.ShowErrorMessage(MethodicListRes.InvalidFileStructureErrorMessage);
                            return false;
                        }
                        List<EnumerableValueDescription> enumerableValues =
                            entry.Size == 0 ? new List<EnumerableValueDescription>() : PreLoadXml<List<EnumerableValueDescription>>(unzipStream);

                        entry = unzipStream.GetNextEntry();
                        if (entry == null || entry.Name != "FilterFunctions")
                        {
                            Shugar.ShowErrorMessage(MethodicListRes.InvalidFileStructureErrorMessage);
                            return false;
                        }
                        List<FilterFunctionDescription> filterFunctions =
                            entry.Size == 0 ? new List<FilterFunctionDescription>() : PreLoadXml<List<FilterFunctionDescription>>(unzipStream);

                        entry = unzipStream.GetNextEntry();
                        if (entry == null || entry.Name != "MethodicCmptGroups")
                        {
                            Shugar.ShowErrorMessage(MethodicListRes.InvalidFileStructureErrorMessage);
                            return false;
                        }
                        List<MethodicCompatibilityDescription> methodicCompatibilityGroups =
                            entry.Size == 0 ? new List<MethodicCompatibilityDescription>() : PreLoadXml<List<MethodicCompatibilityDescription>>(unzipStream);

                        entry = unzipStream.GetNextEntry();
                        if (entry == null || entry.Name != "AnalisysTemplates")
                        {
                            Shugar.ShowErrorMessage(MethodicListRes.InvalidFileStructureErrorMessage);
                            return false;
                        }
                        List<AnalisysTemplateDescription> analisysTemplates =
                            entry.Size == 0 ? new List<AnalisysTemplateDescription>() : PreLoadXml<List<AnalisysTemplateDescription>>(unzipStream);

                        entry = unzipStream.GetNextEntry();
                        if (entry == null || entry.Name != "MatrixAutoFillFunctions")
                        {
                            Shugar.ShowErrorMessage(MethodicListRes.InvalidFileStructureErrorMessage);
                            return false;
                        }
                        List<MatrixAutoFillFunctionDescription> autoFillFunctions =
                            entry.Size == 0 ? new List<MatrixAutoFillFunctionDescription>() : PreLoadXml<List<MatrixAutoFillFunctionDescription>>(unzipStream);

                        // One provider is shared by all the bulk delete queries below.
                        var provider = new ROTOR_DB_dboDB().Provider;
                        #region serial savings
                        // Biomaterial Code is copied only while the local code is empty, so a code
                        // set on this installation survives later imports. Name follows the
                        // language chosen earlier.
                        SaveEntities<Biomaterial, BiomaterialDescription>(biomaterials, provider, (oldBiomaterial, newBiomaterial) =>
                        {
                            oldBiomaterial.Id = newBiomaterial.Id;
                            if(string.IsNullOrEmpty(oldBiomaterial.Code))
                            {
                                oldBiomaterial.Code = newBiomaterial.Code;
                            }
                            oldBiomaterial.Name = Properties.Settings.Default.IsMethodicEnglish ? newBiomaterial.Name1 : newBiomaterial.Name2;
                            oldBiomaterial.Designation = newBiomaterial.Designation;
                            oldBiomaterial.SystemType = (int)newBiomaterial.SystemType;
                        }, null);

                        // Methodic groups and enumerable values follow the same rules: the name or
                        // value comes from the chosen language, and an enumerable value's Code is
                        // filled only while it is empty.
                        SaveEntities<MethodicGroup, MethodicGroupDescription>(methodicGroups, provider, (oldEntity, newEntity) =>
                            {
                                oldEntity.Id = newEntity.Id;
                                oldEntity.Name = Properties.Settings.Default.IsMethodicEnglish ? newEntity.Name1 : newEntity.Name2;
                            }, null);

                        SaveEntities<EnumerableValue, EnumerableValueDescription>(enumerableValues, provider, (oldEntity, newEntity) =>
                            {
                                oldEntity.Id = newEntity.Id;
                                oldEntity.Value = Properties.Settings.Default.IsMethodicEnglish ? newEntity.Value1 : newEntity.Value2;
                                oldEntity.Designation = newEntity.Designation;
                                if (string.IsNullOrEmpty(oldEntity.Code))
                                {
                                    oldEntity.Code = newEntity.Code;
                                }
                            }, null);
                        #endregion

                        #region as if paralell save


                        // For each filter function, parameters no longer in the package are
                        // removed together with their stored values. The values go first because
                        // they refer to the parameter ids. The second delegate then saves the
                        // package's parameters under the function's Id. Example: stored parameters
                        // {1, 2, 3} and package parameters {2, 3, 4} give idsToRemove {1}.
                        SaveEntities<FilterFunction, FilterFunctionDescription>(filterFunctions, provider, (oldFunction, newFunction) =>
                        {
                            oldFunction.Id = newFunction.Id;
                            oldFunction.Name = newFunction.Name;
                            oldFunction.DeviceModelName = newFunction.DeviceModelName;
                            oldFunction.Description = newFunction.Description;
                            oldFunction.ExePath = newFunction.ExePath;
                            oldFunction.ClassPath = newFunction.ClassPath;

                            var allParameters = FilterFunctionParameter.Find(o => o.IdFilterFunction == newFunction.Id).ToList();
                            var idsToRemove =
                                allParameters.Select(o => o.Id).Except(newFunction.Parameters.Select(o => o.Id)).ToList();
                            if(idsToRemove.Count > 0)
                            {
                                new Delete<FilterFunctionParameterValue>(provider)
                                    .Where(FilterFunctionParameterValuesTable.IdFilterFunctionParameterColumnQualifiedName)
                                    .In(idsToRemove).Execute();
                                new Delete<FilterFunctionParameter>(provider)
                                    .Where(FilterFunctionParametersTable.IdColumnQualifiedName)
                                    .In(idsToRemove).Execute();
                            }
                        }, (oldFunction, newFunction) =>
                        {
                            SaveEntities<FilterFunctionParameter, FilterFunctionParameterDescription>(newFunction.Parameters, provider, (oldParameter, newParameter) =>
                                {
                                    oldParameter.Id = newParameter.Id;
                                    oldParameter.Name = newParameter.Name; 
                                    oldParameter.Designation = newParameter.Designation;
                                    oldParameter.IdFilterFunction = newFunction.Id;
                                }, null);
                        });

                        // Analysis templates are saved with an empty FileName.
                        SaveEntities<AnalisysTemplate, AnalisysTemplateDescription>(analisysTemplates, provider, (oldEntity, newEntity) =>
                            {
                                oldEntity.Id = newEntity.Id;
                                oldEntity.Name = newEntity.Name;
                                oldEntity.DeviceModelName = newEntity.DeviceModelName;
                                oldEntity.FileName = string.Empty;
                            }, null);
                        
                        // Same pattern as for filter functions: values no longer in the package
                        // are deleted, then the package's values are saved under the function's
                        // Id. IsForEnumTest is stored as 1 or 0.
                        SaveEntities<MatrixAutoFillFunction, MatrixAutoFillFunctionDescription>(autoFillFunctions, provider, (oldEntity, newEntity) =>
                            {
                                oldEntity.Id = newEntity.Id;
                                oldEntity.ClassPath = newEntity.ClassPath;
                                oldEntity.ExePath = newEntity.ExePath;
                                oldEntity.IsForEnumTest = newEntity.IsForEnumTest ? 1 : 0; 

                                var allValues = MatrixAutoFillValue.Find(o => o.IdMatrixAutoFillFunction == newEntity.Id).ToList();
                                
                                var idsToRemove =
                                allValues.Select(o => o.Id).Except(newEntity.Values.Select(o => o.Id)).ToList();
                                if(idsToRemove.Count > 0)
                                {
                                    new Delete<MatrixAutoFillValue>(provider)
                                        .Where(MatrixAutoFillValuesTable.IdColumnQualifiedName)
                                        .In(idsToRemove).Execute();
                                }
                            }, (oldEntity, newEntity) =>
                            {
                                SaveEntities<MatrixAutoFillValue, MatrixAutoFillValueDescription>(newEntity.Values, provider, (oldValue, newValue) =>
                                    {
                                        oldValue.Id = newValue.Id;
                                        oldValue.ValueCode = newValue.ValueCode;
                                        oldValue.IdEnumerableValue = newValue.IdEnumerableValue;
                                        oldValue.IdMatrixAutoFillFunction = newEntity.Id;
                                    }, null);
                            });

                        // Compatibility groups are saved after analysis templates, whose ids they
                        // store in IdAnalisysTemplate.
                        SaveEntities<MethodicCompatibility, MethodicCompatibilityDescription>(methodicCompatibilityGroups, provider, (oldEntity, newEntity) =>
                            {
                                oldEntity.Id = newEntity.Id;
                                oldEntity.Name = Properties.Settings.Default.IsMethodicEnglish
                                    ? newEntity.Name1
                                    : newEntity.Name2;
                                oldEntity.IdAnalisysTemplate = newEntity.IdAnalisysTemplate;
                            }, null);
                        #endregion

                        entry = unzipStream.GetNextEntry();
                        // The file folders follow the reference lists. Like Methodics, each can be
                        // a folder of entries or a single entry that is a zip of files. Each file
                        // entry is itself a zip that UnzipFiles unpacks.
                        if (entry == null || entry.Name != "CalculationFunctionFiles" && Path.GetDirectoryName(entry.Name) != "CalculationFunctionFiles")
                        {
                            Shugar.ShowErrorMessage(MethodicListRes.InvalidFileStructureErrorMessage);
                            return false;
                        }

                        if (entry.IsDirectory)
                        {
                            while ((entry = unzipStream.GetNextEntry()) != null && Path.GetDirectoryName(entry.Name) == "CalculationFunctionFiles")
                            {
                                // Each archive is unpacked into a subfolder of MethodicFilesPath
                                // named after the entry's file name, and CombineInsideFolder
                                // rejects a name that would resolve outside it. Example: the entry
                                // "CalculationFunctionFiles\Calc1" is unpacked into
                                // MethodicFilesPath\Calc1.
                                string path = CombineInsideFolder(Properties.Settings.Default.MethodicFilesPath, Path.GetFileName(entry.Name));
                                UnzipFiles(path, unzipStream, true, null);
                            }
                        }
                        else
                        {
                            if (entry.Size > 0)
                            {
                                using (ZipInputStream methodicsFilesUnzipStream = new ZipInputStream(unzipStream) { IsStreamOwner = false })
                                {
                                    while ((entry = methodicsFilesUnzipStream.GetNextEntry()) != null)
                                    {
                                        string path = CombineInsideFolder(Properties.Settings.Default.MethodicFilesPath, entry.Name);
                                        UnzipFiles(path, methodicsFilesUnzipStream, true, null);
                                    }
                                }
                            }
                            entry = unzipStream.GetNextEntry();
                        }

                        if (entry == null || entry.Name != "PrintTemplateFiles" && Path.GetDirectoryName(entry.Name) != "PrintTemplateFiles")
                        {
                            Shugar.ShowErrorMessage(MethodicListRes.InvalidFileStructureErrorMessage);
                            return false;
                        }

                        if (entry.IsDirectory)
                        {
                            while ((entry = unzipStream.GetNextEntry()) != null && Path.GetDirectoryName(entry.Name) == "PrintTemplateFiles")
                            {
                                // Print templates are written directly into ResultReportsPath,
                                // with ".rdlc" appended to each stored name; ImportMethodic also
                                // appends ".rdlc" to the template names it assigns.
                                UnzipFiles(Properties.Settings.Default.ResultReportsPath, unzipStream, false, ".rdlc");
                            }
                        }
                        else
                        {
                            if (entry.Size > 0)
                            {
                                using (ZipInputStream printTemplateFilesUnzipStream = new ZipInputStream(unzipStream) { IsStreamOwner = false })
                                {
                                    while (printTemplateFilesUnzipStream.GetNextEntry() != null)
                                    {
                                        UnzipFiles(Properties.Settings.Default.ResultReportsPath, printTemplateFilesUnzipStream, false, ".rdlc");
                                    }
                                }
                            }
                            entry = unzipStream.GetNextEntry();
                        }

                        if (entry == null || entry.Name != "AnalisysTemplateFiles" && Path.GetDirectoryName(entry.Name) != "AnalisysTemplateFiles")
                        {
                            Shugar.ShowErrorMessage(MethodicListRes.InvalidFileStructureErrorMessage);
                            return false;
                        }

                        if (entry.IsDirectory)
                        {
                            while ((entry = unzipStream.GetNextEntry()) != null && Path.GetDirectoryName(entry.Name) == "AnalisysTemplateFiles")
                            {
                                // Analysis template files are unpacked into AnalysisTemplatesPath
                                // without a second archive level and without an added extension.
                                UnzipFiles(Properties.Settings.AnalysisTemplatesPath, unzipStream, false, null);
                            }
                        }
                        else
                        {
                            if (entry.Size > 0)
                            {
                                using (ZipInputStream analisysTemplatesFilesUnzipStream = new ZipInputStream(unzipStream) { IsStreamOwner = false })
                                {
                                    while (analisysTemplatesFilesUnzipStream.GetNextEntry() != null)
                                    {
                                        UnzipFiles(Properties.Settings.AnalysisTemplatesPath, analisysTemplatesFilesUnzipStream, false, null);
                                    }
                                }
                            }
                            entry = unzipStream.GetNextEntry();
                        } 

                        if (entry == null || entry.Name != "MatrixAutoFillFiles" && Path.GetDirectoryName(entry.Name) != "MatrixAutoFillFiles")
                        {
                            Shugar.ShowErrorMessage(MethodicListRes.InvalidFileStructureErrorMessage);
                            return false;
                        }

                        if (entry.IsDirectory)
                        {
                            while ((entry = unzipStream.GetNextEntry()) != null && Path.GetDirectoryName(entry.Name) == "MatrixAutoFillFiles")
                            {
                                // Matrix auto-fill archives are unpacked into per-entry subfolders
                                // of MatrixAutoFilllFunctionsPath, like the calculation function
                                // files.
                                string path = CombineInsideFolder(Properties.Settings.Default.MatrixAutoFilllFunctionsPath, Path.GetFileName(entry.Name));
                                UnzipFiles(path, unzipStream, true, null);
                            }
                        }
                        else
                        {
                            if (entry.Size > 0)
                            {
                                using (ZipInputStream matrixAutoFillFilesUnzipStream = new ZipInputStream(unzipStream) { IsStreamOwner = false })
                                {
                                    while ((entry = matrixAutoFillFilesUnzipStream.GetNextEntry()) != null)
                                    {
                                        string path = CombineInsideFolder(Properties.Settings.Default.MatrixAutoFilllFunctionsPath, entry.Name);
                                        UnzipFiles(path, matrixAutoFillFilesUnzipStream, true, null);
                                    }
                                }
                            }
                            entry = unzipStream.GetNextEntry();
                        }

                        if (entry == null || entry.Name != "FilterFunctionFiles" && Path.GetDirectoryName(entry.Name) != "FilterFunctionFiles")
                        {
                            Shugar.ShowErrorMessage(MethodicListRes.InvalidFileStructureErrorMessage);
                            return false;
                        }

                        // This is the last section, so neither branch reads a following entry.
                        if (entry.IsDirectory)
                        {
                            while ((entry = unzipStream.GetNextEntry()) != null && Path.GetDirectoryName(entry.Name) == "FilterFunctionFiles")
                            {
                                string path = CombineInsideFolder(Properties.Settings.Default.FilterFunctionsFilesPath, Path.GetFileName(entry.Name));
                                UnzipFiles(path, unzipStream, true, null);
                            }
                        }
                        else if (entry.Size > 0)
                        {
                            using (ZipInputStream filterFunctionFilesUnzipStream = new ZipInputStream(unzipStream) { IsStreamOwner = false })
                            {
                                while ((entry = filterFunctionFilesUnzipStream.GetNextEntry()) != null)
                                {
                                    string path = CombineInsideFolder(Properties.Settings.Default.FilterFunctionsFilesPath, entry.Name);
                                    UnzipFiles(path, filterFunctionFilesUnzipStream, true, null);
                                }
                            }
                        }
                        #endregion
                        
                        
                        // Methodics are imported only after all reference rows and files are in
                        // place, and the progress bar advances once per methodic.
                        ProgressBarDialog.Hide();
                        if (files.Count > 0)
                        {
                            int progressValue = 1;
                            ProgressBarDialog.Show(1, files.Count);
                            // One answer to the recalculation question is shared by all methodics
                            // in this import, passed by ref through ImportMethodic into
                            // TryToRecalculate.
                            MessageDialogResult recalculate = MessageDialogResult.None;
                            foreach (KeyValuePair<MethodicDescription, Methodic> pair in files)
                            {
                                ImportMethodic(pair.Key, pair.Value, ref recalculate);
                                ProgressBarDialog.Value = ++progressValue;
                            }
                        }
                        else
                        {
                            // A package with no new or changed methodic reports an error and
                            // returns false, so the callers do not record the CRCs of the other
                            // sections either.
                            Shugar.ShowErrorMessage(MethodicListRes.NoMethodicsToActivate);
                            return false;
                        }
                    }
                }
                ProgressBarDialog.Hide();
                Shugar.ShowInfoMessage(MethodicListRes.ImportCompleteMessage);
                Entities.Refresh();
                // Sets the default sample biomaterial to the Id of the single biomaterial of type
                // Simple.
                Sample.DefaultIdBiomaterial = Biomaterial.SingleOrDefault(o => o.SystemType == (int)DataAccess.Enums.BiomaterialType.Simple).Id;
                return true;
            }
            catch (Exception ex)
            {
                // Errors are logged and shown, and the method returns false. These include an
                // InvalidDataException from CombineInsideFolder and any exception that
                // ImportMethodic rethrows.
                MessageDialog.ShowError(MethodicListRes.ErrorMethodicImportMessage, Rotor.Properties.Resources.WelcomeText);
                UnknownException.ExceptionLogger.Log(ex);
            }
            finally
            {
                // Hides the progress bar on every path, including the early returns.
                ProgressBarDialog.Hide();
            }
            return false;
        }

        /// <summary>
        /// Imports a package zip chosen by the user. It lists each file entry with its CRC, drops
        /// entries whose CRC matches the saved PackageDescription, and drops methodics for models
        /// with no working device. It then copies what remains into a temporary zip and imports
        /// that. Top-level entries not selected are written with no data, so each section is still
        /// present. On success, the folder of the chosen file is saved as LastFolder for
        /// GetLastFolder.
        /// </summary>
        public void ImportMethodicsFromFile(string methodicsFile)
        {
            PackageDescription packageDescription = OpenPackageDescriptionFile();
            List<DescriptionEntry> serverEntries = new List<DescriptionEntry>();

            // Model names of devices in Worked status. Methodics for other models are neither
            // imported nor recorded, so they are offered again once such a device is working.
            var devList = Device.Find(o => o.Status == (int)DeviceStatus.Worked).Select(o => o.Model.Name)
                .Distinct().ToList();

            try
            {
                ProgressBarDialog.Show(MethodicListRes.ConnectingMessage);

                ProgressBarDialog.Description = MethodicListRes.PackageDataAnalyzeDescription;
                Dictionary<string, long> entriesToLoad = new Dictionary<string, long>();
                MethodicDescriptionLib.Publication.PackageInfo packageInfo = null;
                using (FileStream outputArchive = new FileStream(methodicsFile, FileMode.Open, FileAccess.Read))
                {
                    using (ZipInputStream unzipStream = new ZipInputStream(outputArchive))
                    {
                        ZipEntry entryToLoad;

                        while ((entryToLoad = unzipStream.GetNextEntry()) != null)
                        {
                            if (entryToLoad.IsDirectory == false)
                            {
                                // PackageInfo is read for its methodic list and kept out of the
                                // CRC bookkeeping.
                                if (entryToLoad.Name == "PackageInfo")
                                {
                                    XmlSerializer serializer = new XmlSerializer(typeof(MethodicDescriptionLib.Publication.PackageInfo));
                                    packageInfo = (MethodicDescriptionLib.Publication.PackageInfo)serializer.Deserialize(unzipStream);
                                    continue;
                                }
                                // Dictionary.Add throws on a repeated name, and the catch below
                                // reports that as an import error.
                                entriesToLoad.Add(entryToLoad.Name, entryToLoad.Crc);
                                serverEntries.Add(new DescriptionEntry { Name = entryToLoad.Name, Crc = entryToLoad.Crc });
                            }
                        }
                    }
                }
                // Saved CRCs are used only when at least one biomaterial exists, so with an empty
                // database every entry is loaded even if PackageDescription is still on disk.
                // Example: saved {Biomaterials: 100} and archive {Biomaterials: 100, Methodics\7:
                // 55} leave only Methodics\7 to load.
                if (packageDescription != null)
                {
                    if (Biomaterial.Exists(o => true))
                    {
                        foreach (DescriptionEntry oldEntry in packageDescription.Entries)
                        {
                            if (entriesToLoad.ContainsKey(oldEntry.Name) && entriesToLoad[oldEntry.Name] == oldEntry.Crc)
                            {
                                entriesToLoad.Remove(oldEntry.Name);
                            }
                            else
                            {
                                // A saved entry whose CRC changed is marked 0 in serverEntries.
                                // After a successful import, the update step writes the real CRC
                                // for every entry that was loaded.
                                var serverEntry = serverEntries.FirstOrDefault(o => o.Name == oldEntry.Name);
                                if (serverEntry != null)
                                    serverEntry.Crc = 0;
                            }
                        }
                    }
                }
                if (packageInfo != null)
                {
                    foreach (var methodicInfo in packageInfo.Methodics)
                    {
                        if(devList.Contains(methodicInfo.DeviceModelName) == false)
                        {
                            // Methodic entries are named "<folder>\<Id>". If no entry matches,
                            // FirstOrDefault returns a default pair whose Key is null, and nothing
                            // is removed.
                            string key = entriesToLoad.FirstOrDefault(o => Path.GetDirectoryName(o.Key) == "Methodics" &&
                                Path.GetFileName(o.Key)== methodicInfo.Id.ToString()).Key;
                            if(key != null)
                            {
                                entriesToLoad.Remove(key);
                                var entry = serverEntries.First(o => o.Name == key);
                                serverEntries.Remove(entry);
                            }
                        }
                    }
                }



                // Builds the prepared archive in a temporary file. Folder entries are copied,
                // selected files are copied with their data, and top-level files that were not
                // selected are written with no data so every expected section keeps its place.
                // Files inside a folder that were not selected are left out.
                if (entriesToLoad.Count > 0)
                {
                    string file = Path.GetTempFileName();
                    using (FileStream fileStream = new FileStream(file, FileMode.Open))
                    {
                        using (FileStream outputArchive = new FileStream(methodicsFile, FileMode.Open, FileAccess.Read))
                        {
                            using (ZipOutputStream zipStream = new ZipOutputStream(fileStream))
                            {
                                using (ZipInputStream unzipStream = new ZipInputStream(outputArchive))
                                {
                                    ZipEntry entryToLoad;

                                    while ((entryToLoad = unzipStream.GetNextEntry()) != null)
                                    {
                                        if (entryToLoad.IsDirectory == true)
                                        {
                                            zipStream.PutNextEntry(new ZipEntry(entryToLoad.Name));
                                            byte[] buffer = new byte[2048];
                                            int size;
                                            do
                                            {
                                                size = unzipStream.Read(buffer, 0, buffer.Length);
                                                zipStream.Write(buffer, 0, size);
                                            } while (size > 0);
                                        }
                                        else
                                        {
                                            if (entriesToLoad.ContainsKey(entryToLoad.Name) == true)
                                            {
                                                zipStream.PutNextEntry(new ZipEntry(entryToLoad.Name));
                                                // Copies the entry data in 2048-byte blocks; the
                                                // final read of 0 bytes writes nothing and ends the
                                                // loop.
                                                byte[] buffer = new byte[2048];
                                                int size;
                                                do
                                                {
                                                    size = unzipStream.Read(buffer, 0, buffer.Length);
                                                    zipStream.Write(buffer, 0, size);
                                                } while (size > 0);
                                            }
                                            else 
                                                if (Path.GetDirectoryName(entryToLoad.Name) == string.Empty)
                                                {
                                                    // A top-level section with nothing to load is
                                                    // written without data, so the prepared reader finds
                                                    // it in order and treats it as empty.
                                                    zipStream.PutNextEntry(new ZipEntry(entryToLoad.Name));
                                                }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The prepared reader shows its own progress, so this bar is hidden first. On
                    // false the method returns before PackageDescription is updated, so the same
                    // entries are offered next time.
                    ProgressBarDialog.Hide();
                    if (ImportMethodicsFromPreparedFile(file) == false)
                        return;
                    ProgressBarDialog.Show();

                    //update crc              
                    foreach (DescriptionEntry entry in serverEntries)
                    {
                        if (entriesToLoad.ContainsKey(entry.Name))
                        {
                            // Entries skipped for lack of an import password are saved with CRC 0
                            // instead of their real CRC, so the next import compares them as
                            // changed.
                            entry.Crc = skippedEntries.Contains(entry.Name) ? 0 : entriesToLoad[entry.Name];
                        }
                    }

                    File.Delete(file);
                    //save servers entries
                    if (packageDescription == null)
                        packageDescription = new PackageDescription();
                    // serverEntries replaces the saved list entirely: entries missing from this
                    // archive, or dropped by the device filter, disappear from PackageDescription.
                    packageDescription.Entries = serverEntries;
                    packageDescription.LastFolder = Path.GetDirectoryName(methodicsFile);
                    SavePackageDescriptionFile(packageDescription);
                }
                else
                {
                    ProgressBarDialog.Hide();
                    Shugar.ShowInfoMessage(MethodicListRes.NothingToUpdateMessage);
                }
                Sample.DefaultIdBiomaterial = Biomaterial.SingleOrDefault(o => o.SystemType == (int)DataAccess.Enums.BiomaterialType.Simple).Id;
            }
            catch (Exception ex)
            {
                MessageDialog.ShowError(MethodicListRes.ErrorMethodicImportMessage, Rotor.Properties.Resources.WelcomeText);
                new UnknownException(ex);
            }
            finally
            {
                // Removes finished downloads from the shared download manager; no download is
                // started on this path.
                DownloadManager.Instance.ClearEnded();
                ProgressBarDialog.Hide();
            }
        }

        /// <summary>
        /// Uses the same selection logic as ImportMethodicsFromFile, but the package is a remote
        /// zip at the configured URL, reached with the configured credentials. Load fills in the
        /// entry list, and each chosen entry is then downloaded separately through DownloadEntry
        /// and written into the temporary zip by AddEntryToArchive. LastFolder is left unchanged on
        /// this path.
        /// </summary>
        public void ImportMethodicsFromUrl()
        {
            PackageDescription packageDescription = OpenPackageDescriptionFile();
            List<DescriptionEntry> serverEntries = new List<DescriptionEntry>();
            try
            {
                ProgressBarDialog.Show(MethodicListRes.ConnectingMessage);
                var resourceLocation = new ResourceLocation
                {
                    Authenticate = Properties.Settings.Default.MethodicsPackageNeedAuthenticate,
                    Login = Properties.Settings.Default.MethodicsPackageLogin,
                    Password = Properties.Settings.Default.MethodicsPackagePassword,
                    URL = Properties.Settings.Default.MethodicsPackageUrl,
                    ProtocolProviderType = typeof(ZipProtocolProvider).AssemblyQualifiedName
                };
                // Only the URL and the login are logged.
                ApplicationLogger.Log(@"Try to connect to url:""{0}"", user=""{1}""",
                    resourceLocation.URL, resourceLocation.Login);

                MyDownloader.Extension.Zip.ZipRemoteFile zipRemoteFile = new ZipRemoteFile(resourceLocation);
                try
                {
                    zipRemoteFile.Load();
                }
                catch (WebException webEx)
                {
                    // A WebException while loading the entry list is reported as a connection
                    // failure with its own message; other exceptions reach the generic handler
                    // below.
                    ApplicationLogger.Log(webEx);
                    ProgressBarDialog.Hide();
                    MessageDialog.ShowError(MethodicListRes.ConnectingErrorMessage, MethodicListRes.ConnectinError);
                    return;
                }

                ProgressBarDialog.Description = MethodicListRes.PackageDataAnalyzeDescription;
                Dictionary<string, long> entriesToLoad = new Dictionary<string, long>();
                bool hasPackageInfo = false;
                // A null or empty entry list leaves entriesToLoad empty, so the method ends with
                // the nothing-to-update message.
                if (zipRemoteFile.Entries != null && zipRemoteFile.Entries.Length > 0)
                {
                    ZipEntry[] entries = zipRemoteFile.Entries;
                    foreach (ZipEntry entryToLoad in entries)
                    {
                        if (entryToLoad.IsDirectory == false)
                        {
                            if (entryToLoad.Name == "PackageInfo")
                            {
                                hasPackageInfo = true;
                                continue;
                            }
                            entriesToLoad.Add(entryToLoad.Name, entryToLoad.Crc);
                            serverEntries.Add(new DescriptionEntry { Name = entryToLoad.Name, Crc = entryToLoad.Crc });
                        }

                    }

                    if (packageDescription != null)
                    {
                        // As in the file import, saved CRCs are trusted only when biomaterials
                        // exist.
                        if (Biomaterial.Exists(o => true))
                        {
                            foreach (DescriptionEntry oldEntry in packageDescription.Entries)
                            {
                                if (entriesToLoad.ContainsKey(oldEntry.Name) && entriesToLoad[oldEntry.Name] == oldEntry.Crc)
                                {
                                    entriesToLoad.Remove(oldEntry.Name);
                                }
                                else
                                {
                                    var serverEntry = serverEntries.FirstOrDefault(o => o.Name == oldEntry.Name);
                                    if (serverEntry != null)
                                        serverEntry.Crc = 0;
                                }
                            }
                        }
                    }
 
                }

                if (hasPackageInfo == true)
                {
                        {
                            string file = Path.GetTempFileName();
                            // PackageInfo is downloaded to a temporary file, deserialized and
                            // deleted, only so that methodics for models without a working device
                            // can be filtered out.
                            DownloadEntry(file, "PackageInfo", zipRemoteFile);
                            MethodicDescriptionLib.Publication.PackageInfo packageInfo = null;
                            using(FileStream fs = new FileStream(file, FileMode.Open))
                            {
                                XmlSerializer serializer = new XmlSerializer(typeof(MethodicDescriptionLib.Publication.PackageInfo));
                                packageInfo = (MethodicDescriptionLib.Publication.PackageInfo)serializer.Deserialize(fs);
                            }
        
                            File.Delete(file);
        
                            var devList = Device.Find(o => o.Status == (int)DeviceStatus.Worked).Select(o => o.Model.Name);
                            foreach (var methodicInfo in packageInfo.Methodics)
                            {
                                if (devList.Contains(methodicInfo.DeviceModelName) == false)
                                {
                                    string key = entriesToLoad.FirstOrDefault(o => Path.GetDirectoryName(o.Key) == "Methodics" &&
                                        Path.GetFileName(o.Key) == methodicInfo.Id.ToString()).Key;
                                    if (key != null)
                                    {
                                        entriesToLoad.Remove(key);
                                        var entry = serverEntries.First(o => o.Name == key);
                                        serverEntries.Remove(entry);
                                    }
                                }
                            }
                        }
                }

                // Sections are added in exactly the order ImportMethodicsFromPreparedFile expects;
                // reordering these calls makes its structure check fail.
                if (entriesToLoad.Count > 0)
                {
                    ProgressBarDialog.Description = MethodicListRes.PackagaDataDownloadDescription;
                    string file = Path.GetTempFileName();
                    using (FileStream fileStream = new FileStream(file, FileMode.Open))
                    {
                        using (ZipOutputStream zipStream = new ZipOutputStream(fileStream))
                        {
                            if (hasPackageInfo == true)
                            {
                                // Passing null makes AddEntryToArchive copy PackageInfo as one
                                // entry, without filtering.
                                AddEntryToArchive(zipStream, null, zipRemoteFile, "PackageInfo");
                            }
                            AddEntryToArchive(zipStream, entriesToLoad, zipRemoteFile, "Methodics");
                            AddEntryToArchive(zipStream, entriesToLoad, zipRemoteFile, "Biomaterials");
                            AddEntryToArchive(zipStream, entriesToLoad, zipRemoteFile, "MethodicGroups");
                            AddEntryToArchive(zipStream, entriesToLoad, zipRemoteFile, "EnumerableValues");
                            AddEntryToArchive(zipStream, entriesToLoad, zipRemoteFile, "FilterFunctions");
                            AddEntryToArchive(zipStream, entriesToLoad, zipRemoteFile, "MethodicCmptGroups");
                            AddEntryToArchive(zipStream, entriesToLoad, zipRemoteFile, "AnalisysTemplates");
                            AddEntryToArchive(zipStream, entriesToLoad, zipRemoteFile, "MatrixAutoFillFunctions");
                            AddEntryToArchive(zipStream, entriesToLoad, zipRemoteFile, "CalculationFunctionFiles");
                            AddEntryToArchive(zipStream, entriesToLoad, zipRemoteFile, "PrintTemplateFiles");
                            AddEntryToArchive(zipStream, entriesToLoad, zipRemoteFile, "AnalisysTemplateFiles");
                            AddEntryToArchive(zipStream, entriesToLoad, zipRemoteFile, "MatrixAutoFillFiles");
                            AddEntryToArchive(zipStream, entriesToLoad, zipRemoteFile, "FilterFunctionFiles");
                        }
                    }
                    ProgressBarDialog.Hide();
                    if (ImportMethodicsFromPreparedFile(file) == false)
                        return;
                    ProgressBarDialog.Show();

                    //update crc
                    foreach (DescriptionEntry entry in serverEntries)
                    {
                        if (entriesToLoad.ContainsKey(entry.Name))
                        {
                            entry.Crc = skippedEntries.Contains(entry.Name) ? 0 : entriesToLoad[entry.Name];
                        }
                    }
                    File.Delete(file);
                    //save servers entries
                    if (packageDescription == null)
                        packageDescription = new PackageDescription();
                    packageDescription.Entries = serverEntries;
                    // No folder is recorded, since the package did not come from a local folder.
                    SavePackageDescriptionFile(packageDescription);
                }
                else
                {
                    ProgressBarDialog.Hide();
                    Shugar.ShowInfoMessage(MethodicListRes.NothingToUpdateMessage);
                }
                Sample.DefaultIdBiomaterial = Biomaterial.SingleOrDefault(o => o.SystemType == (int)DataAccess.Enums.BiomaterialType.Simple).Id;
                
            }
            catch (Exception ex)
            {
                MessageDialog.ShowError(MethodicListRes.ErrorMethodicImportMessage, Rotor.Properties.Resources.WelcomeText);
                new UnknownException(ex);
            }
            finally
            {
                DownloadManager.Instance.ClearEnded();
                ProgressBarDialog.Hide();
            }
        }



        /// <summary>
        /// Writes one section of the prepared archive from the remote zip. If the section name
        /// itself is selected, or the filter is null, it is downloaded as a single entry. Otherwise
        /// the selected entries inside the folder of that name are collected. None gives an empty
        /// entry, so the section is still present; some give a folder entry followed by each
        /// downloaded file. Example: "Methodics" with "Methodics\3" and "Methodics\9" selected
        /// writes "Methodics\" and then both files.
        /// </summary>
        private void AddEntryToArchive(
            ZipOutputStream archive,
            IDictionary<string, long> entriesToLoad,
            MyDownloader.Extension.Zip.ZipRemoteFile zipRemoteFile,
            string entryName)
        {
            List<string> listedEntries = new List<string>();
            if (entriesToLoad == null || entriesToLoad.ContainsKey(entryName))
            {
                listedEntries.Add(entryName);
            }
            else
            {
                listedEntries.AddRange((from o in entriesToLoad
                                        where Path.GetDirectoryName(o.Key) == entryName
                                        select o.Key));
                if (listedEntries.Count == 0)
                {
                    archive.PutNextEntry(new ZipEntry(entryName));
                }
                else
                {
                    // The trailing backslash makes this a directory entry, which sends the
                    // prepared reader into its folder branch.
                    archive.PutNextEntry(new ZipEntry(entryName + '\\'));

                }
            }

            foreach (string listedEntry in listedEntries)
            {
                archive.PutNextEntry(new ZipEntry(listedEntry));
                // Each entry is downloaded into its own temporary file, copied into the archive in
                // 2048-byte blocks, and then deleted.
                string file = Path.GetTempFileName();
                DownloadEntry(file, listedEntry, zipRemoteFile);
                using (FileStream fileStream = new FileStream(file, FileMode.Open))
                {
                    byte[] buffer = new byte[2048];
                    int size;
                    do
                    {
                        size = fileStream.Read(buffer, 0, buffer.Length);
                        archive.Write(buffer, 0, size);
                    } while (size > 0);
                }
                File.Delete(file);
            }
        }

        /// <summary>
        /// Downloads one named entry of the remote zip to entryPath and returns only after the
        /// downloader raises Ending. Any existing file is deleted first; callers pass names from
        /// Path.GetTempFileName, which already creates an empty file there.
        /// </summary>
        private void DownloadEntry(string entryPath, string entryName, ZipRemoteFile zipRemoteFile)
        {
            if (File.Exists(entryPath))
            {
                File.Delete(entryPath);
            }
            ResourceLocation location = new ResourceLocation();
            location.Authenticate = Properties.Settings.Default.MethodicsPackageNeedAuthenticate;
            location.Login = Properties.Settings.Default.MethodicsPackageLogin;
            location.Password = Properties.Settings.Default.MethodicsPackagePassword;
            location.URL = Properties.Settings.Default.MethodicsPackageUrl;
            location.ProtocolProviderType = typeof(ZipProtocolProvider).AssemblyQualifiedName;

            // The location is rebuilt from settings on each call. The entry name and the already
            // loaded remote file are attached to the downloader through ZipProtocolProvider.
            Downloader downloader = DownloadManager.Instance.Add(location, null, entryPath, 1, false);
            ZipProtocolProvider.SetZipEntryNameProperty(downloader, entryName);
            ZipProtocolProvider.SetZipRemoteFileProperty(downloader, zipRemoteFile);

            // The handler is attached and the flag set before Start, so an Ending raised right
            // away still clears the flag that the loop below waits on.
            downloader.Ending += DownloadArchiveEnding;
            isWaiting = true;
            downloader.Start();
            do
            {
                //wait when file will download
            }
            while (isWaiting == true);
        }//DownloadEntry()
        
        /// <summary>
        /// Runs for any downloader that this list subscribed to, and only clears the wait flag.
        /// </summary>
        private void DownloadArchiveEnding(object sender, EventArgs e)
        {
            isWaiting = false;
        }

        /// <summary>
        /// Reads the current data of stream as a zip and writes its files under path, creating the
        /// folder if needed. The first entry of that zip is read and not written. With isArchived,
        /// the second entry is opened as a further zip and its entries are written; otherwise the
        /// remaining entries of the first level are written. A non-empty extention is appended to
        /// each file name.
        /// </summary>
        private static void UnzipFiles(string path, Stream stream, bool isArchived, string extention)
        {
            if (Directory.Exists(path) == false)
            {
                Directory.CreateDirectory(path);
            }
            using (ZipInputStream unzipStream = new ZipInputStream(stream) { IsStreamOwner = false })
            {
                
                unzipStream.GetNextEntry();
               if (isArchived)
               {
                   unzipStream.GetNextEntry();
                   using (ZipInputStream zipUnzipStream = new ZipInputStream(unzipStream) { IsStreamOwner = false })
                   {
                       UnzipFiles(path, zipUnzipStream, extention);
                   }
               }
               else
               {
                   UnzipFiles(path, unzipStream, extention);
               }
               
            }
        }

        /// <summary>
        /// Writes each remaining entry of stream to a file named after the entry, plus extention,
        /// under path, replacing any existing file. CombineInsideFolder throws for a name that
        /// resolves outside path, which ends the import through the caller's catch.
        /// </summary>
        private static void UnzipFiles(string path, ZipInputStream stream, string extention)
        {
            ZipEntry entry;
            while ((entry = stream.GetNextEntry()) != null)
            {
                string filePath = CombineInsideFolder(path, 
                    string.IsNullOrEmpty(extention) ? entry.Name : entry.Name + extention);
                using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
                {
                    int size;
                    byte[] buffer = new byte[2048];
                    do
                    {
                        size = stream.Read(buffer, 0, buffer.Length);
                        fileStream.Write(buffer, 0, size);
                    } while (size > 0);
                }
            }
        }

        /// <summary>
        /// Returns the full path of name under folder and throws InvalidDataException if it
        /// resolves anywhere else; an empty folder means the current directory. The prefix ends
        /// with a separator so that a sibling with a longer name fails: with folder C:\Data,
        /// "..\DataX\f" resolves to C:\DataX\f, which starts with C:\Data but not with C:\Data\. A
        /// rooted name replaces the folder in Path.Combine and is rejected the same way.
        /// </summary>
        private static string CombineInsideFolder(string folder, string name)
        {
            string fullFolder = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            string fullPath = Path.GetFullPath(Path.Combine(fullFolder, name));
            string prefix = fullFolder.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? fullFolder
                : fullFolder + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException(string.Format("Archive entry \"{0}\" is outside of the target folder.", name));
            }
            return fullPath;
        }

        /// <summary>
        /// One archive entry name with the CRC recorded at the last successful import; 0 marks an
        /// entry to be loaded again.
        /// </summary>
        public class DescriptionEntry
        {
            public string Name { get; set; }
            public long Crc { get; set; }
        }

        /// <summary>
        /// Serialized as XML to MethodicFilesPath\PackageDescription. Holds the entries of the last
        /// import and, for file imports, the folder the package came from.
        /// </summary>
        public class PackageDescription
        {
            public List<DescriptionEntry> Entries { get; set; }
            public string LastFolder { get; set; }
        }

        /// <summary>
        /// Returns null when the file is missing or cannot be opened or deserialized, because every
        /// exception is caught here. Callers then treat every entry as new.
        /// </summary>
        private static PackageDescription OpenPackageDescriptionFile()
        {
            PackageDescription packageDescription = null;
            string path = Path.Combine(Properties.Settings.Default.MethodicFilesPath, "PackageDescription");
            if (File.Exists(path))
            {
                try
                {
                    using (FileStream fileStream = new FileStream(path, FileMode.Open))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(PackageDescription));
                        packageDescription = (PackageDescription)serializer.Deserialize(fileStream);
                    }
                }
                catch
                {
                }
            }
            return packageDescription;
        }

        /// <summary>
        /// Overwrites the whole file with the given description.
        /// </summary>
        private static void SavePackageDescriptionFile(PackageDescription packageDescription)
        {
            string path = Path.Combine(Properties.Settings.Default.MethodicFilesPath, "PackageDescription");
            using (FileStream fileStream = new FileStream(path, FileMode.Create))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(PackageDescription));
                serializer.Serialize(fileStream, packageDescription);
            }
        }

        /// <summary>
        /// Folder of the last package imported from a file, or null if none is recorded.
        /// </summary>
        public string GetLastFolder()
        {
            var packageDescription = OpenPackageDescriptionFile();
            return packageDescription != null ? packageDescription.LastFolder : null;
        }

        #region Import
        /// <summary>
        /// Writes one methodic from its package description. Its compatibility group, that group's
        /// analysis template, and the template's device model must already exist; if any is
        /// missing, an error is shown and the methodic is skipped unchanged. For an existing
        /// methodic, child rows missing from the package are deleted, and matrices, the result
        /// function, filter values and biomaterial links are removed outright. Then the methodic
        /// and all its children are saved from the description. If the version changed, running
        /// tasks may be recalculated afterwards.
        /// </summary>
        private static void ImportMethodic(MethodicDescription md, Methodic methodic, ref MessageDialogResult recalculate)
        {
            DeviceModel deviceModel;
            bool canCreate;
    
            bool systemChanged;
            IDataProvider provider = new ROTOR_DB_dboDB().Provider;

            var methodicCompatibility = MethodicCompatibility.SingleOrDefault(o => o.Id == md.IdMethodicCmptGroup);
            if (methodicCompatibility == null)
            {
                Shugar.ShowErrorMessage(string.Format(MethodicListRes.MethodicCmptGroupNotFoundFormatMessage,
                    md.IdMethodicCmptGroup, md.Name1, md.Name2));
                return;
            }

            var analisysTemplate = AnalisysTemplate.SingleOrDefault(o => o.Id == methodicCompatibility.IdAnalisysTemplate);
            if (analisysTemplate == null)
            {
                Shugar.ShowErrorMessage(string.Format(MethodicListRes.AnalisysTemplateNotFoundFormatMessage,
                   methodicCompatibility.IdAnalisysTemplate, md.Name1, md.Name2));
                return;
            }

            deviceModel = DeviceModel.SingleOrDefault(o => o.Name == analisysTemplate.DeviceModelName);
            if (deviceModel == null)
            {
                Shugar.ShowErrorMessage(string.Format(MethodicListRes.DeviceModelNotFoundFormatMessage, 
                    analisysTemplate.DeviceModelName, md.Name1, md.Name2));
                return;
            }

            canCreate = false;
            systemChanged = false;

            bool isChannelSettingsChanged = false;

            if (methodic == null)
            {
                methodic = new Methodic
                {
                    DeviceModel = deviceModel
                };
            }
            else
            {
                methodic.DeviceModel = deviceModel;
            }

            try
            {
                // The status is decided before any field is copied, from the device model's
                // configured channels and the package status.
                SetMethodicStatus(md, methodic);
                if (methodic.IsNew() == false)
                {
                    // Recalculation is considered only when the stored version differs from the
                    // package version.
                    if (methodic.Version != md.Version)
                    {
                        canCreate = true;
                    }


                    #region Properties with identifiers

                    var reagentIds = md.Reagents.Select(o => o.Id).ToArray();

                    #region Reagent
                    try
                    {

                        // Reagents of this methodic that are not in the package are deleted. The
                        // NotIn clause is added only for a non-empty id list, so an empty list
                        // deletes every reagent of the methodic. The same pattern is used for
                        // parameters, channel settings and graphs below.
                        var deleteQuery =
                            new Delete<Reagent>(provider)
                                .Where(ReagentsTable.IdMethodicColumn)
                                .IsEqualTo(md.Id);
                        if (reagentIds.Count() > 0)
                        {
                            deleteQuery.And(ReagentsTable.IdColumn).NotIn(reagentIds);
                        }
                        deleteQuery.Execute();
                    }
                    catch(InvalidOperationException ex)
                    {
                        //restrict delete if reagent used in task
                        ApplicationLogger.Log(ex);
                        // After this failure the methodic is set NotActive, its Version is saved
                        // as 0 so the next import retries it, and no recalculation is offered.
                        Shugar.ShowErrorMessage(string.Format(MethodicListRes.ReagentCannotBeDeleted, methodic.ShortName));
                        methodic.Status = (int)DataAccess.Enums.MethodicStatus.NotActive;
                        systemChanged = true;
                        canCreate = false;
                    }
                    #endregion


                    #region ConfigurableParameter
                    var configurableParameterIds = md.ConfigurableParameters.Select(o => o.Id).ToArray();

                    //delete SerieValues
                    var confParamsQueryToDelete =
                        new Select(provider, ConfigurableParametersTable.IdColumn)
                            .From<ConfigurableParameter>()
                            .Where(ConfigurableParametersTable.IdMethodicColumn).IsEqualTo(md.Id);
                    if (configurableParameterIds.Length > 0)
                    {
                        confParamsQueryToDelete.And(ConfigurableParametersTable.IdColumn).NotIn(
                            configurableParameterIds);
                    }

                    new Delete<SerieValue>(provider)
                                .Where(SerieValuesTable.IdConfParamColumn).In(confParamsQueryToDelete)
                                .Execute();

                    //delete  configurable parameters
                    var configurableParametersDeleteQuery =
                        new Delete<ConfigurableParameter>(provider)
                            .Where(ConfigurableParametersTable.IdMethodicColumn).IsEqualTo(md.Id);
                    if (configurableParameterIds.Length > 0)
                    {
                        configurableParametersDeleteQuery.And(ConfigurableParametersTable.IdColumn).NotIn(configurableParameterIds);
                    }
                    configurableParametersDeleteQuery.Execute();
                    #endregion

                    #region Reset task results
                    // This clears IdResultCalculationFunction on the Test rows of this methodic.
                    // The link is set again below for its calculated tests.
                    new Update<Test>(provider).Set(o => o.IdResultCalculationFunction == null).Where(o => o.IdMethodic == md.Id).Execute();

                    #endregion

                    #region resultinterpretationmatrix
                    // Matrices are deleted completely and rebuilt from md.Matrixes below.
                    DeleteMatrix(md.Id, provider);
                    #endregion
                    #region result calculation function
                    // The methodic's link is cleared and saved before the function row is deleted,
                    // because the methodic row refers to it. A new function is created further
                    // down if the package has one.
                    var function = methodic.ResultCalculationFunction;
                    if (function != null)
                    {
                        methodic.IdResultCalculationFunction = null;
                        methodic.Save();
                        new Delete<ResultFunctionParameter>(provider)
                            .Where<ResultFunctionParameter>(o => o.IdResultCalculationFunction == function.Id).Execute();
                        function.Delete();
                    }
                    #endregion

                    #region Filter function parameter values
                    new Delete<FilterFunctionParameterValue>(provider)
                        .Where<FilterFunctionParameterValue>(o => o.IdMethodic == md.Id).Execute();
                    #endregion

                    #region BiomaterialID
                    new Delete<MethodicBiomaterial>(provider)
                        .Where<MethodicBiomaterial>(o => o.IdMethodic == md.Id).Execute();
                    #endregion

                    #region ChannelSettings
                    // Channel settings no longer in the package are deleted; the remaining ones
                    // are updated by SaveEntities below.
                    var channelsSettingsQueryToDelete =
                        new Delete<ChannelSetting>(provider)
                            .Where(ChannelSettingsTable.IdMethodicColumn).IsEqualTo(md.Id);
                    var channelsSettingsIds = md.ChannelsSettings.Select(o => o.Id).ToArray();
                    if (channelsSettingsIds.Count() > 0)
                    {
                        channelsSettingsQueryToDelete
                            .And(ChannelSettingsTable.IdColumn).NotIn(channelsSettingsIds);
                    }
                    channelsSettingsQueryToDelete.Execute();
                    #endregion

                    var graphIds = md.Graphs.Select(o => o.Id).ToArray();

                    #region GraphComponentValue
                    // For graphs no longer in the package, component values, components and the
                    // graphs themselves are deleted in that order, each table before the one it
                    // refers to.
                    var graphComponentsQuery =
                        new Select(provider, GraphComponentsTable.IdColumn)
                            .From<GraphComponent>()
                            .Where(GraphComponentsTable.IdGraphColumn).In(
                                new Select(provider, GraphsTable.IdColumn)
                                    .From<Graph>().Where<Graph>(o => o.IdMethodic == methodic.Id));
                    if (graphIds.Length > 0)
                    {
                        graphComponentsQuery
                            .And(GraphComponentsTable.IdGraphColumn).NotIn(graphIds);
                    }
                    new Delete<GraphComponentValue>(provider)
                        .Where(GraphComponentValuesTable.IdGraphComponentColumn).In(graphComponentsQuery)
                        .Execute();
                    #endregion

                    #region GraphComponent
                    var graphComponentQueryToDelete =
                        new Delete<GraphComponent>(provider)
                            .Where(GraphComponentsTable.IdGraphColumn).In(
                                new Select(provider, GraphsTable.IdColumn)
                                    .From<Graph>().Where<Graph>(o => o.IdMethodic == methodic.Id));
                    if (graphIds.Count() > 0)
                    {
                        graphComponentQueryToDelete
                            .And(GraphComponentsTable.IdGraphColumn).NotIn(graphIds);
                    }
                    graphComponentQueryToDelete.Execute();

                    #endregion

                    #region Graphs
                    var graphQueryToDelete =
                        new Delete<Graph>(provider)
                            .Where(GraphsTable.IdMethodicColumn).IsEqualTo(md.Id);
                    if (graphIds.Count() > 0)
                    {
                        graphQueryToDelete.And(GraphsTable.IdColumn).NotIn(graphIds);
                    }
                    graphQueryToDelete.Execute();
                    #endregion
                    #endregion
                }


                // From here on, new and existing methodics take the same path. The row takes the
                // package Id, and the name and short name come from the language chosen at the
                // first import.
                methodic.Id = md.Id;
                methodic.PublicationDate = md.PublicationDate;              
                methodic.IdFilterFunction = md.IdFilterFunction;
                methodic.IdGroup = md.IdMethodicGroup;
                methodic.IdCompatibility = md.IdMethodicCmptGroup;
                methodic.Name = Properties.Settings.Default.IsMethodicEnglish ? md.Name1 : md.Name2;
                methodic.ShortName = Properties.Settings.Default.IsMethodicEnglish ? md.ShortName1 : md.ShortName2;

                ApplicationLogger.Debug(string.Format(@"Importing of  Id = {1}, ""{0}""; ", methodic.ShortName, methodic.Id));

                // Code, like the print template path, is filled from the package only while the
                // local value is empty, so local edits survive later imports.
                if(string.IsNullOrEmpty(methodic.Code))
                {
                    methodic.Code = md.Code;
                }
                methodic.IsAllowReuseCalibration = md.IsAllowReuseCalibration ? 1 : 0;
                if(string.IsNullOrEmpty(methodic.PrintTemplateFilePath))
                {
                    // Example: with English chosen and PrintTemplateFileName1 "Blank7", the path
                    // becomes "Blank7.rdlc".
                    string path = Properties.Settings.Default.IsMethodicEnglish
                    ? md.PrintTemplateFileName1
                    : md.PrintTemplateFileName2;
                    if (!string.IsNullOrEmpty(path))
                    {
                        path += ".rdlc";
                        methodic.PrintTemplateFilePath = path;
                    }
                }
                // A Version of 0 makes the next comparison with the entry CRC find a change, so a
                // methodic whose reagent delete failed is imported again next time.
                if (systemChanged)
                {
                    methodic.Version = 0;
                }
                else
                {
                    methodic.Version = md.Version;
                }

                methodic.Save();
                methodic.Id = md.Id;

                SaveEntities<ConfigurableParameter, ConfigurableParameterDescription>(md.ConfigurableParameters, provider, (oldEntity, newEntity) =>
                {
                    oldEntity.Id = newEntity.Id;
                    oldEntity.Name = Properties.Settings.Default.IsMethodicEnglish ? newEntity.Name1 : newEntity.Name2;
                    oldEntity.Type = (int)newEntity.ParameterType;
                    oldEntity.Designation = newEntity.Designation;
                    // Each configurable parameter is tied to the package's methodic Id, and
                    // IsSerieValue is stored as 1 or 0.
                    oldEntity.IdMethodic = md.Id;
                    oldEntity.IsSerieValue = newEntity.IsSerieValue ? 1 : 0;
                    oldEntity.Value = newEntity.Value;
                }, null);

                // isChannelSettingsChanged records whether any channel's CalculationSettings
                // differs from the stored value; TryToRecalculate uses it to decide which results
                // to mark dirty.
                SaveEntities<ChannelSetting, ChannelSettingsDescription>(md.ChannelsSettings, provider, (oldEntity, newEntity) =>
                {
                    oldEntity.Id = newEntity.Id;
                    oldEntity.ChannelName = newEntity.ChannelName;
                    if (oldEntity.CalculationSettings != newEntity.CalculationSettings)
                    {
                        isChannelSettingsChanged = true;
                    }
                    oldEntity.CalculationSettings = newEntity.CalculationSettings;
                    oldEntity.IdMethodic = md.Id;
                }, null);

                // Reagent type, constraint and order are copied as stored; an enum value is saved
                // as its integer.
                SaveEntities<Reagent, ReagentDescription>(md.Reagents, provider, (oldEntity, newEntity) =>
                {
                    oldEntity.Id = newEntity.Id;
                    oldEntity.Name = Properties.Settings.Default.IsMethodicEnglish ? newEntity.Name1 : newEntity.Name2;
                    oldEntity.IdMethodic = md.Id;
                    oldEntity.Type = (int)newEntity.Type;
                    oldEntity.Designation = newEntity.Designation;
                    oldEntity.RequireConstraint = (int)newEntity.Constraint;                    
                    oldEntity.ReagentsOrder = newEntity.Order;
                }, null);

                ResultCalculationFunction rcf = null;

                // A new ResultCalculationFunction row is saved first to get its Id, which the
                // methodic, the result parameters and the calculated tests then store.
                if (md.ResultCalculationFunction != null)
                {
                    rcf = new ResultCalculationFunction { FileName = string.Empty };
                    rcf.Save();
                    methodic.IdResultCalculationFunction = rcf.Id;
                    methodic.Save();
                    SaveEntities<ResultFunctionParameter, ResultCalculationFunctionResultDescription>(md.ResultCalculationFunction.CalculatedResults, provider, (oldEntity, newEntity) =>
                    {
                        oldEntity.Id = newEntity.Id;
                        oldEntity.Name = Properties.Settings.Default.IsMethodicEnglish ? newEntity.Name1 : newEntity.Name2;
                        oldEntity.Designation = newEntity.Designation;
                        oldEntity.IdResultCalculationFunction = rcf.Id;
                        oldEntity.Type = (int)newEntity.ParameterType;
                        oldEntity.IsForEachPoint = newEntity.IsForEachPoint ? 1 : 0;
                        oldEntity.IsForEachChannel = newEntity.IsForEachChannel ? 1 : 0;
                        oldEntity.IsForEachSample = newEntity.IsForEachSample ? 1 : 0;
                        oldEntity.IsShowWithResults = newEntity.IsShowWithResults ? 1 : 0;
                    }, null);
                }

                // Test Code is filled only while it is empty, like methodic Code; name and unit
                // follow the chosen language.
                SaveEntities<Test, TestDescription>(md.Tests, provider, (oldEntity, newEntity) =>
                {
                    oldEntity.Id = newEntity.Id;
                    oldEntity.Name = Properties.Settings.Default.IsMethodicEnglish ? newEntity.Name1 : newEntity.Name2;
                    oldEntity.Designation = newEntity.Designation;
                    oldEntity.Unit = Properties.Settings.Default.IsMethodicEnglish ? newEntity.Unit1 : newEntity.Unit2;
                    oldEntity.Type = (int)newEntity.TestType;
                    if(string.IsNullOrEmpty(oldEntity.Code))
                    {
                        oldEntity.Code = newEntity.Code;
                    }
                    oldEntity.IdMethodic = md.Id;

                    if(md.ResultCalculationFunction != null && rcf != null)
                    {
                        //check whether that test is calculating
                        if (md.ResultCalculationFunction.CalculatedTests.Any(o => o.Id == newEntity.Id))
                        {
                            oldEntity.IdResultCalculationFunction = rcf.Id;
                        }
                    }


                    // The test's available values are deleted in the first delegate and recreated
                    // from AvailableValuesIds in the second, so the stored set is replaced by the
                    // package set.
                    var delQuery = new Delete<TestAvailableValue>(provider)
                        .Where<TestAvailableValue>(o => o.IdTest == newEntity.Id);
                    delQuery.Execute();
                }, (oldTest, newTest) =>
                {
                    foreach (long availableValueId in newTest.AvailableValuesIds)
                    {
                        new TestAvailableValue { IdEnumerableValue = availableValueId, IdTest = newTest.Id }.Save();
                    }
                });


                SaveEntities<ReactionMix, ReactionMixDescription>(md.ReactionMixes, provider, (oldMix, newMix) =>
                    {
                        oldMix.Id = newMix.Id;
                        oldMix.Name = Properties.Settings.Default.IsMethodicEnglish ? newMix.Name1 : newMix.Name2;
                        oldMix.Designation = newMix.Designation;
                        oldMix.IdMethodic = md.Id;
                    }, (oldMix, newMix) =>
                    {
                        // Channels are saved for each reaction mix, with IdReactionMix taken from
                        // the package mix and IdTestDetecting from the channel's IdTest.
                        SaveEntities<Channel, ChannelDescription>(newMix.Channels, provider, (oldChannel, newChannel) =>
                            {
                                oldChannel.Id = newChannel.Id;
                                oldChannel.Name = newChannel.Name;
                                oldChannel.IdReactionMix = newMix.Id;
                                oldChannel.CalibrationPriority = newChannel.CalibrationPriority;
                                oldChannel.IsVKO = newChannel.IsVKO ? 1 : 0;
                                oldChannel.ChannelBinding1 = newChannel.ChannelBinding1;
                                oldChannel.ChannelBinding2 = newChannel.ChannelBinding2;
                                oldChannel.IdTestDetecting = newChannel.IdTest;
                            }, null);
                    });

                //matrixes
                foreach (ResultInterpretationMatrixDescription matrix in md.Matrixes)
                {
                    // Each matrix is rebuilt with the ids from the package; for an existing
                    // methodic, DeleteMatrix removed the old rows above.
                    SaveResultInterpretationMatrix(md.Id, matrix);
                }

                SaveEntities<Graph, GraphDescription>(md.Graphs, provider, (oldGraph, newGraph) =>
                {
                    oldGraph.Id = newGraph.Id;
                    oldGraph.Name = Properties.Settings.Default.IsMethodicEnglish ? newGraph.Name1 : newGraph.Name2;
                    oldGraph.Designation = newGraph.Designation;
                    oldGraph.IdMethodic = md.Id;
                }, (oldGraph, newGraph) =>
                {
                    SaveEntities<GraphComponent, GraphComponentDescription>(newGraph.Components, provider, (oldComponent, newComponent) =>
                    {
                        oldComponent.Id = newComponent.Id;
                        oldComponent.Name = Properties.Settings.Default.IsMethodicEnglish ? newComponent.Name1 : newComponent.Name2;
                        oldComponent.Designation = newComponent.Designation;
                        oldComponent.Type = (int)newComponent.Type;
                        // The stroke colour is stored as "A;R;G;B" in decimal, so opaque red
                        // becomes "255;255;0;0".
                        oldComponent.Color = string.Format("{0};{1};{2};{3}", 
                            newComponent.StrokeColor.A, 
                            newComponent.StrokeColor.R, 
                            newComponent.StrokeColor.G, 
                            newComponent.StrokeColor.B);
                        oldComponent.IdGraph = newGraph.Id;
                        oldComponent.DashType = (int)newComponent.DashType;
                        oldComponent.Thickness = (int)newComponent.ThicknessType;
                    }, null);
                });

                // Filter function parameter values are tied to this methodic; for an existing
                // methodic the old ones were deleted above.
                SaveEntities<FilterFunctionParameterValue, FilterFunctionParameterValueDescription>(md.FilterFunctionParameterValues, provider, (oldValue, newValue) =>
                {
                    oldValue.IdFilterFunctionParameter = newValue.IdParameter;
                    oldValue.IdMethodic = md.Id;
                    oldValue.Value = newValue.ParameterValue;
                }, null);

                // For an existing methodic every biomaterial link was deleted above, so one link
                // per listed id is inserted here.
                foreach (long id in md.BiomaterialIds)
                {
                    new MethodicBiomaterial { IdMethodic = md.Id, IdBiomaterial = id }.Save();
                }

                ApplicationLogger.Debug("Import is done");
            }
            catch(Exception)
            {
                // If the row has been saved by this point, its Version is set to 0 so the next
                // import retries it. The exception is then rethrown to the prepared-file reader,
                // which stops the import and reports it.
                if (methodic.IsNew() == false)
                {
                    methodic.Version = 0;
                    methodic.Save();
                }
                throw;
            }
            // Recalculation runs outside the try. The progress bar is hidden for the question and
            // shown again even if recalculation throws.
            if (canCreate)
            {
                try
                {
                    ProgressBarDialog.Hide();
                    TryToRecalculate(methodic, isChannelSettingsChanged, ref recalculate);
                }
                finally
                {
                    ProgressBarDialog.Show();
                }
            }
        }//ImportMethodic()

        /// <summary>
        /// A new methodic starts Active. Unless it is NotActive, it becomes NotActive, with the
        /// previous status kept in OldStatus, when its device model has no channel setting or a
        /// package reaction mix uses a channel outside the configured list. Then, if an existing
        /// methodic is Blocked in the package, it is blocked when an unfinished or finished reagent
        /// serie exists. If it is NotActive, Blocked is recorded in OldStatus instead, so
        /// ActivateMethodic restores Blocked later. Without such a serie it becomes Deactivated.
        /// </summary>
        private static void SetMethodicStatus(MethodicDescription md, Methodic methodic)
        {
            if (methodic.IsNew())
            {
                methodic.Status = (int)DataAccess.Enums.MethodicStatus.Active;
            }
            if (methodic.Status != (int)DataAccess.Enums.MethodicStatus.NotActive)
            {

                var selectedChannels = Properties.Settings.Default.DeviceModelChannels.FirstOrDefault(o => o.First == methodic.DeviceModel.Name);
                if (selectedChannels == null)
                {
                    methodic.OldStatus = methodic.Status;
                    methodic.Status = (int)DataAccess.Enums.MethodicStatus.NotActive;
                }
                else if (selectedChannels.Second != null && selectedChannels.Second.Count > 0)
                {
                    foreach (var mix in md.ReactionMixes)
                    {
                        if (mix.Channels.All(o => selectedChannels.Second.Any(x=> x == o.Name)) == false)
                        {
                            methodic.OldStatus = methodic.Status;
                            methodic.Status = (int)DataAccess.Enums.MethodicStatus.NotActive;
                            break;
                        }
                    }
                }
            }
            if (methodic.IsNew() == false && md.Status == MethodicDescriptionLib.E_MethodicStatus.Blocked)
            {
                var reagentSerie = (from o in methodic.ReagentSeries
                                    where o.Status == (int)ReagentSerieStatus.UnFinished
                                    || o.Status == (int)ReagentSerieStatus.Finished
                                    select o).FirstOrDefault();
                if (reagentSerie != null)
                {
                    if (methodic.Status == (int)DataAccess.Enums.MethodicStatus.NotActive)
                        methodic.OldStatus = (int)DataAccess.Enums.MethodicStatus.Blocked;
                    else
                        methodic.Status = (int)DataAccess.Enums.MethodicStatus.Blocked;
                }
                else
                {
                    methodic.Status = (int)DataAccess.Enums.MethodicStatus.Deactivated;
                }
            }
        }//SetMethodicStatus()

        /// <summary>
        /// Saves the matrix row and then its parts in dependency order. Sources come before clause
        /// columns, which store IdMatrixSource, and both column kinds come before records, whose
        /// values store column ids. All ids are taken from the package.
        /// </summary>
        private static void SaveResultInterpretationMatrix(long methodicId, ResultInterpretationMatrixDescription rimd)
        {
            ResultInterpretationMatrix rim = new ResultInterpretationMatrix
                {
                    Id = rimd.Id,
                    IdMethodic = methodicId,
                    Name = rimd.Name,
                    IsForReagents = rimd.IsForReagents?1: 0
                };
            rim.Save();

            foreach (MatrixBiomaterialTestDescription biomaterialTest in rimd.BiomaterialTests)
            {
                SaveMatrixBiomaterialTest(rimd.Id, biomaterialTest);
            }

            foreach (ResultIntepretationMatrixSourceDescription sourceData in rimd.SourceData)
            {
                SaveMatrixSource(rimd.Id, sourceData);
            }

            foreach (ResultInterpretationMatrixClauseColumnDescription clauseColumn in rimd.ClauseColumns)
            {
                SaveMatrixClauseColumn(clauseColumn);
            }

            foreach (ResultInterpretationMatrixResultColumnDescription resultColumn in rimd.ResultColumns)
            {
                SaveMatrixResultColumn(rimd.Id, resultColumn);
            }

            foreach (ResultInterpretationMatrixRecordDescription record in rimd.Records)
            {
                SaveMatrixRecord(rimd.Id, record);
            }
        }//SaveResultInterpretationMatrix()

        private static void SaveMatrixBiomaterialTest(long matrixId, MatrixBiomaterialTestDescription biomaterialTest)
        {
            MatrixBiomaterial mb = new MatrixBiomaterial
                {
                    Id = biomaterialTest.Id,
                    IdMatrix = matrixId,
                    IdTest = biomaterialTest.IdTest
                };
            
            // IdBiomaterial is copied only when the package supplies one; otherwise the entity
            // keeps its default.
            if (biomaterialTest.IdBiomaterial != null)
                mb.IdBiomaterial = biomaterialTest.IdBiomaterial.Value;
            
            mb.Save();
        }//SaveMatrixBiomaterialTest()

        private static void SaveMatrixRecord(long matrixId, ResultInterpretationMatrixRecordDescription record)
        {
            MatrixRecord mr = new MatrixRecord
                    {
                        Id = record.Id,
                        IdMatrix = matrixId
                    };
            mr.Save();

            foreach (ResultInterpretationMatrixClauseValueDescription clauseValue in record.RecordClauseValues)
            {
                SaveMatrixClauseValue(record.Id, clauseValue);
            }

            foreach (ResultInterpretationMatrixResultValueDescription resultValue in record.RecordResultValues)
            {
                SaveMatrixResultValue(record.Id, resultValue);
            }
        }//SaveMatrixRecord()

        private static void SaveMatrixClauseValue(long matrixRecordId, ResultInterpretationMatrixClauseValueDescription clauseValue)
        {
            // Reading .Value of a null IdMatrixClauseColumn throws InvalidOperationException,
            // which ImportMethodic catches; it sets the methodic version to 0 and rethrows. The
            // other .Value reads in these save methods behave the same way.
            MatrixClauseValue mcv = new MatrixClauseValue
                {
                    Id = clauseValue.Id,
                    IdMatrixRecord = matrixRecordId,
                    IdAvailableValue = clauseValue.IdAvailableValue,
                    ClauseValue = clauseValue.ClauseValue,
                    IdMatrixClauseColumn = clauseValue.IdMatrixClauseColumn.Value
                };
            mcv.Save();
        }//SaveMatrixClauseValue()

        private static void SaveMatrixResultValue(long matrixRecordId, ResultInterpretationMatrixResultValueDescription resultValue)
        {
            // TestValue follows the language chosen at the first import.
            MatrixResultValue mrv = new MatrixResultValue
                {
                    Id = resultValue.Id,
                    IdMatrixRecord = matrixRecordId,
                    IdAvailableValue = resultValue.IdAvailableValue,
                    TestValue = Properties.Settings.Default.IsMethodicEnglish ? resultValue.TestValue1 : resultValue.TestValue2,
                    IdMatrixResultColumn = resultValue.IdMatrixResultColumn.Value
                };
            mrv.Save();
        }//SaveMatrixResultValue()

        private static void SaveMatrixResultColumn(long matrixId, ResultInterpretationMatrixResultColumnDescription resultColumn)
        {
            MatrixResultColumn mrc = new MatrixResultColumn
                {
                    Id = resultColumn.Id,
                    IdMatrix = matrixId,
                    IdReagent = resultColumn.IdReagent,
                    IdTest = resultColumn.IdTest.Value,
                    Index = resultColumn.Index,
                    IdMatrixAutoFillFunction = resultColumn.IdMatrixAutoFill
                };
            mrc.Save();
        }//SaveMatrixResultColumn()

        private static void SaveMatrixClauseColumn(ResultInterpretationMatrixClauseColumnDescription clauseColumn)
        {
            // Both threshold rows are saved before the column so their ids can be stored on it; a
            // missing threshold leaves that id null.
            MatrixClauseColumn mcc = new MatrixClauseColumn
                {
                    Id = clauseColumn.Id,
                    IdChannel = clauseColumn.IdChannel,
                    IdMatrixSource = clauseColumn.IdMatrixSource.Value,
                    IdNegativeThreasholdValue = SaveMatrixThreasholdValue(clauseColumn.NegativeThreasholdValue),
                    IdPositiveThreasholdValue = SaveMatrixThreasholdValue(clauseColumn.PositiveThreasholdValue),
                    IdReactionMix = clauseColumn.IdReactionMix,
                    Index = clauseColumn.Index
                };
            mcc.Save();
        }//SaveMatrixClauseColumn()

        /// <summary>
        /// Saves threashold value to database and returns saved identifier.
        /// </summary>
        private static long? SaveMatrixThreasholdValue(ThreasholdValueDescription threasholdValue)
        {
            if (threasholdValue == null)
            {
                return null;
            }
            MatrixClauseColumnThreasholdValue mcctv = new MatrixClauseColumnThreasholdValue
                {
                    Id = threasholdValue.Id,
                    IdConfigurableParameter = threasholdValue.IdConfigurableParameter,
                    IdResultFunctionParameter = threasholdValue.IdResultFunctionParameter,
                    ThreasholdValue = threasholdValue.ThreasholdValue
                };
            mcctv.Save();
            // Returns the package Id, which is also the Id the row was saved with.
            return threasholdValue.Id;
        }//SaveMatrixThreasholdValue()

        private static void SaveMatrixSource(long matrixId, ResultIntepretationMatrixSourceDescription sourceData)
        {
            MatrixSource ms = new MatrixSource
                {
                    Id = sourceData.Id,
                    IdMatrix = matrixId,
                    DeviceResultName = sourceData.DeviceResultName,
                    IdResultFunctionParameter = sourceData.IdResultFunctionParameter,
                    IdTest = sourceData.IdTest
                };
            ms.Save();
        }//SaveMatrixSource()

        /// <summary>
        /// Deletes every matrix of the methodic and every row that depends on it, children before
        /// the rows they refer to: biomaterial tests, clause and result values reached through
        /// records, records, clause columns, their threshold values, result columns, sources, and
        /// finally the matrices. Nothing happens when the methodic has no matrix.
        /// </summary>
        private static void DeleteMatrix(long methodicId, IDataProvider provider)
        {
            var matrices = new Select(provider, ResultInterpretationMatricesTable.IdColumn)
                .From<ResultInterpretationMatrix>()
                .Where<ResultInterpretationMatrix>(o => o.IdMethodic == methodicId).ToList<ResultInterpretationMatrix>()
                .Select(o => o.Id).ToList();
            if (matrices.Count > 0)
            {
                new Delete<MatrixBiomaterial>(provider)
                    .Where(MatrixBiomaterialsTable.IdMatrixColumn).In(matrices).Execute();

                new Delete<MatrixClauseValue>(provider)
                    .Where(MatrixClauseValuesTable.IdMatrixRecordColumn).In(new Select(provider,
                            MatrixRecordsTable.IdColumn).From<MatrixRecord>()
                        .Where(MatrixRecordsTable.IdMatrixColumn).In(matrices)).Execute();

                new Delete<MatrixResultValue>(provider)
                    .Where(MatrixResultValuesTable.IdMatrixRecordColumn).In(new Select(provider,
                            MatrixRecordsTable.IdColumn).From<MatrixRecord>()
                        .Where(MatrixRecordsTable.IdMatrixColumn).In(matrices)).Execute();

                new Delete<MatrixRecord>(provider)
                    .Where(MatrixRecordsTable.IdMatrixColumn).In(matrices).Execute();

                // Threshold ids are read before the clause columns are deleted, because afterwards
                // nothing links them to this matrix. The threshold rows are deleted only after the
                // columns that refer to them.
                var clauses = new Select(provider, MatrixClauseColumnsTable.IdPositiveThreasholdValueColumn)
                        .From<MatrixClauseColumn>()
                        .Where(MatrixClauseColumnsTable.IdMatrixSourceColumn).In(new Select
                            (provider, MatrixSourcesTable.IdColumn).From<MatrixSource>()
                            .Where(MatrixSourcesTable.IdMatrixColumn).In(matrices)).ToList<MatrixClauseColumn>();
                var positiveThresholdIds = clauses
                    .Where(o => o.IdPositiveThreasholdValue != null)
                    .Select(o => (long)o.IdPositiveThreasholdValue).ToList();
                var negativeThresholdIds = new Select(provider, MatrixClauseColumnsTable.IdNegativeThreasholdValueColumn)
                        .From<MatrixClauseColumn>()
                        .Where(MatrixClauseColumnsTable.IdMatrixSourceColumn).In(new Select
                            (provider, MatrixSourcesTable.IdColumn).From<MatrixSource>()
                            .Where(MatrixSourcesTable.IdMatrixColumn).In(matrices)).ToList<MatrixClauseColumn>()
                            .Where(o => o.IdNegativeThreasholdValue != null)
                            .Select(o => (long)o.IdNegativeThreasholdValue).ToList();

                new Delete<MatrixClauseColumn>(provider)
                    .Where(MatrixClauseColumnsTable.IdMatrixSourceColumn).In(new Select
                        (provider, MatrixSourcesTable.IdColumn).From<MatrixSource>()
                        .Where(MatrixSourcesTable.IdMatrixColumn).In(matrices)).Execute();

                new Delete<MatrixClauseColumnThreasholdValue>(provider)
                    .Where(MatrixClauseColumnThreasholdValuesTable.IdColumn).In(positiveThresholdIds.Concat(negativeThresholdIds)).Execute();

                if (positiveThresholdIds.Count > 0)
                {
                    new Delete<MatrixClauseColumnThreasholdValue>(provider)
                    .Where(MatrixClauseColumnThreasholdValuesTable.IdColumn).In(positiveThresholdIds).Execute();
                }
                if (negativeThresholdIds.Count > 0)
                {
                    new Delete<MatrixClauseColumnThreasholdValue>(provider)
                    .Where(MatrixClauseColumnThreasholdValuesTable.IdColumn).In(negativeThresholdIds).Execute();
                }

                new Delete<MatrixResultColumn>(provider)
                    .Where(MatrixResultColumnsTable.IdMatrixColumn).In(matrices).Execute();

                new Delete<MatrixSource>(provider)
                    .Where(MatrixSourcesTable.IdMatrixColumn).In(matrices).Execute();

                ResultInterpretationMatrix.Delete(o => o.IdMethodic == methodicId);
            }
        }//DeleteMatrix()

        /// <summary>
        /// Опрашивает пользователя, необходимо ли пересчитывать задания-методики,
        /// связанные с импортированной методикой. 
        /// </summary>
        private static void TryToRecalculate(
            Methodic methodic,
            bool isChannelSettingsChanged,
            ref MessageDialogResult recalculate)
        {
            // Finds the task-methodics of this methodic whose task is InWork; if there are none,
            // nothing is asked.
            var taskMethodicsInWork =
                new Select(new ROTOR_DB_dboDB().Provider).From<DeviceTaskMethodic>().InnerJoin(DatabaseInfo.cschema.DeviceTaskMethodicsDef.IdTask,
                    DatabaseInfo.cschema.DeviceTasksDef.Id).Where(DatabaseInfo.cschema.DeviceTasksDef.Status).IsEqualTo(
                    (int)DataAccess.Enums.DeviceTaskStatus.InWork).And(DatabaseInfo.cschema.DeviceTaskMethodicsDef.IdMethodic).
                    IsEqualTo(methodic.Id).ToList<DeviceTaskMethodic>();

            if(taskMethodicsInWork.Count == 0)
            {
                return;
            }

            // Example: if the first methodic's question is answered Yes, it is recalculated and
            // the next methodic asks again. Yes to all recalculates this methodic and all later
            // ones without asking. No skips this one and all later ones without asking.
            if (recalculate == MessageDialogResult.No)
            {
                return;
            }
            if (recalculate != MessageDialogResult.YesToAll)
            {
                recalculate = MessageDialog.AskQuestion(
                    string.Format(MethodicListRes.AskForRecalculateTaskMethodicsAfterMethodicChangedMessage, methodic.Name), 
                    MessageDialogButton.YesNo | MessageDialogButton.YesToAll);
            }
            if ((recalculate == MessageDialogResult.YesToAll || recalculate == MessageDialogResult.Yes))
            {
                try
                {
                    ProgressBarDialog.Show(1, taskMethodicsInWork.Count);

                    foreach (var taskMethodic in taskMethodicsInWork)
                    {
                        ProgressBarDialog.Value++;

                        // Only tasks whose device model is loaded and initialized are
                        // recalculated; others are skipped without a message. If channel settings
                        // changed, processing settings and processed results are marked dirty;
                        // otherwise only the filtered results are.
                        IRotorDeviceModel deviceModel = App.GetDeviceModel(taskMethodic.Task.DeviceModel.Name, true);
                        if (deviceModel != null && deviceModel.IsInitialized)
                        {
                            if (isChannelSettingsChanged == true)
                            {
                                DeviceTaskManager.SetProcSettingsDirty(deviceModel, taskMethodic);
                                DeviceTaskManager.SetProcessedResultsDirty(taskMethodic);
                            }
                            else
                            {
                                DeviceTaskManager.SetFilteredResultsDirty(taskMethodic);
                            }
                            DeviceTaskManager.CalculateTaskMethodic(deviceModel, taskMethodic);
                        }
                    }

                    // The task list is refreshed and the finished event is sent once, after the
                    // loop, not once per task.
                    App.EventsManager.RefreshTaskList();
                    App.EventsManager.SendCalculateFinished();
                }
                finally
                {
                    ProgressBarDialog.Hide();
                }
            }
        }//TryToRecalculate()
        #endregion

        #region Event handlers

        /// <summary>
        /// When the list closes, warns if no methodic is Active or Blocked.
        /// </summary>
        private static void OnClose(object sender, EventArgs e)
        {
            if (Methodic.Exists(o => o.Status == (int)DataAccess.Enums.MethodicStatus.Active ||
                        o.Status == (int)DataAccess.Enums.MethodicStatus.Blocked) == false)
            {
                Shugar.ShowWarningMessage(MethodicListRes.NoActiveMethodicsMessage);
            }
        }

        /// <summary>
        /// After two yes/no confirmations, deletes the selected methodics one at a time, each in
        /// its own transaction on a shared connection. A failure rolls back that methodic and
        /// rethrows, which ends the loop; methodics already committed stay deleted.
        /// </summary>
        public void DeleteMethodic()
        {
            if(Shugar.YesNoConfirm(MethodicListRes.AskForConfirmDeleteMethodic) &&
                Shugar.YesNoConfirm(MethodicListRes.AskForSecondConfirmDeleteMethodic))
                {
                    try
                    {
                        // Works on a copy of the selection rather than the live collection.
                        List<Methodic> methodics = SelectedItems.ToList();
                        ProgressBarDialog.Show(0, methodics.Count);
                        foreach (var methodic in methodics)
                        {
                            ProgressBarDialog.Value++;

                            using (SharedDbConnectionScope sharedConnectionScope =
                                new SharedDbConnectionScope(new ROTOR_DB_dboDB().Provider))
                            {
                                // The scope shares one connection for the database calls made
                                // inside it, and the transaction is begun on that connection.
                                var DbTrn = sharedConnectionScope.CurrentConnection.BeginTransaction();
                                try
                                {
                                    DeleteMethodic(methodic);

                                    DbTrn.Commit();
                                }
                                catch (Exception)
                                {
                                    DbTrn.Rollback();
                                    throw;
                                }

                            }
                        }
                    }
                    finally
                    {
                        ProgressBarDialog.Hide();
                        Entities.Refresh();
                    }
                }
        }
        #endregion

        /// <summary>
        /// Removes a methodic and everything that refers to it, children before parents. The order
        /// is: task records and their result files, sample orders, tasks left with no methodic,
        /// reagent series, per-methodic settings, matrices, tests, reagents, mixes, graphs, the
        /// methodic row, its result function, and finally its PackageDescription entry.
        /// </summary>
        private static void DeleteMethodic(Methodic methodic)
        {
            // The reference to the last used reagent serie is cleared and saved first, because the
            // series are deleted further down.
            methodic.IdLastUsedSerie = null;
            methodic.Save();
            ApplicationLogger.Debug("DeleteMethodic");

            #region DeviceTaskMethodic Deleting
            List<long> taskIds = new List<long>();
            foreach (DeviceTaskMethodic deviceTaskMethodic in methodic.DeviceTaskMethodics)
            {
                DataBaseHelper.DeleteDeviceTaskMethodic(deviceTaskMethodic);

                // Result files are removed only when the task's device model is available; the
                // database rows are deleted either way.
                IRotorDeviceModel deviceModel = App.GetDeviceModel(deviceTaskMethodic.Task.DeviceModel.Name, false);
                if (deviceModel != null)
                {
                    DeviceTaskManager.DeleteDeviceTaskMethodicFileResults(deviceTaskMethodic);
                }
                // Task ids are collected without duplicates so that tasks left empty can be
                // deleted below.
                if (taskIds.Contains(deviceTaskMethodic.IdTask) == false)
                    taskIds.Add(deviceTaskMethodic.IdTask);
            }
            #endregion

            List<long> archivedTaskIds = new List<long>();
            foreach (ArchivedDeviceTaskMethodic archivedDeviceTaskMethodic in methodic.ArchivedDeviceTaskMethodics)
            {
                DataBaseHelper.DeleteArchivedDeviceTaskMethodic(archivedDeviceTaskMethodic);

                if (archivedTaskIds.Contains(archivedDeviceTaskMethodic.IdTask) == false)
                    archivedTaskIds.Add(archivedDeviceTaskMethodic.IdTask);
            }


            SampleOrder.Delete(o => o.IdMethodic == methodic.Id);
            ArchivedSampleOrder.Delete(o => o.IdMethodic == methodic.Id);


            ApplicationLogger.Debug("DeleteMethodic#1");

            IDataProvider provider = new ROTOR_DB_dboDB().Provider;
            // Deletes only those collected tasks that have no DeviceTaskMethodic left, so a task
            // shared with other methodics is kept.
            if (taskIds.Count > 0)
                new Delete<DeviceTask>(provider)
                    .Where(DatabaseInfo.cschema.DeviceTasksDef.Id).NotIn(new Select(provider, DeviceTaskMethodicsTable.IdTaskColumnQualifiedName).From<DeviceTaskMethodic>())
                    .And(DatabaseInfo.cschema.DeviceTasksDef.Id).In(taskIds).Execute();

            // Archived task ids pass through the same filter against the DeviceTaskMethodic table.
            if (archivedTaskIds.Count > 0)
                new Delete<DeviceTask>(provider)
                    .Where(DatabaseInfo.cschema.DeviceTasksDef.Id).NotIn(new Select(provider, DeviceTaskMethodicsTable.IdTaskColumnQualifiedName).From<DeviceTaskMethodic>())
                    .And(DatabaseInfo.cschema.DeviceTasksDef.Id).In(archivedTaskIds).Execute();

            #region Clearing of methodic info
            new Delete<SerieValue>(provider).Where(SerieValuesTable.IdSerieColumn)
                .In(new Select(provider, ReagentSeriesTable.IdColumn).From<ReagentSerie>()
                    .Where<ReagentSerie>(o => o.IdMethodic == methodic.Id)).Execute();

            ReagentSerie.Delete(o => o.IdMethodic == methodic.Id);

            //delete in inverse from methodic creation
            FilterFunctionParameterValue.Delete(o => o.IdMethodic == methodic.Id);
            MethodicBiomaterial.Delete(o => o.IdMethodic == methodic.Id);
            ChannelSetting.Delete(o => o.IdMethodic == methodic.Id);

            DeleteMatrix(methodic.Id, provider);

            // Test available values, reagent repeats, channels and graph components are deleted
            // through sub-selects on their parent tables, before the parent rows themselves.
            new Delete<TestAvailableValue>(provider)
                .Where(TestAvailableValuesTable.IdTestColumn)
                .In(new Select(provider, TestsTable.IdColumn).From<Test>()
                    .Where<Test>(o => o.IdMethodic == methodic.Id))
                .Execute();

            ConfigurableParameter.Delete(o => o.IdMethodic == methodic.Id);

            new Delete<ReagentRepeat>(provider)
                .Where(ReagentRepeatsTable.IdReagentColumn)
                .In(new Select(provider, ReagentsTable.IdColumn).From<Reagent>()
                    .Where<Reagent>(o => o.IdMethodic == methodic.Id))
                    .Execute();

            Reagent.Delete(o => o.IdMethodic == methodic.Id);
            new Delete<Channel>(provider)
                .Where(ChannelsTable.IdReactionMixColumn)
                .In(new Select(provider, ReactionMixesTable.IdColumn).From<ReactionMix>()
                    .Where<ReactionMix>(o => o.IdMethodic == methodic.Id))
                .Execute();

            ReactionMix.Delete(o => o.IdMethodic == methodic.Id);
            Test.Delete(o => o.IdMethodic == methodic.Id);

            new Delete<GraphComponent>(provider)
                .Where(GraphComponentsTable.IdGraphColumn)
                .In(new Select(provider, GraphsTable.IdColumn).From<Graph>()
                    .Where<Graph>(o => o.IdMethodic == methodic.Id))
                .Execute();

            Graph.Delete(o => o.IdMethodic == methodic.Id);

            methodic.Delete();
            #endregion

            // The result function is deleted after the methodic row that refers to it, and its
            // parameters are deleted first.
            if (methodic.IdResultCalculationFunction.HasValue)
            {
                new Delete<ResultFunctionParameter>(provider)
                    .Where(ResultFunctionParametersTable.IdResultCalculationFunctionColumn)
                    .IsEqualTo(methodic.IdResultCalculationFunction).Execute();
                ResultCalculationFunction.Delete(o => o.Id == methodic.IdResultCalculationFunction);
            }

            // Removes the methodic's entry from PackageDescription ("Methodics\17" for Id 17 on
            // Windows), so a later import treats it as new and loads it again.
            DeleteFromPackageDescription(Path.Combine("Methodics", methodic.Id.ToString()));
        }

        /// <summary>
        /// Returns how many entries named entryName were removed, and rewrites the file only if at
        /// least one was. A missing or unreadable file gives 0.
        /// </summary>
        private static int DeleteFromPackageDescription(string entryName)
        {
            int count = 0;
            PackageDescription packageDescription = OpenPackageDescriptionFile();
            if (packageDescription != null)
            {
                count = packageDescription.Entries.RemoveAll(o => o.Name == entryName);
                if (count > 0)
                    SavePackageDescriptionFile(packageDescription);
            }
            return count;
        }
        #endregion

    }//class vmMethodicList
}//namespace Rotor.Process.Admin.ViewModel
