/*
 * Imports new samples into an editable list from the clipboard or from a file, and asks the user
 * what to do with duplicates. Every entry point hands the parsed list to addImportedSamples. That
 * method checks each sample against the list, gives it a negative temporary id, copies patient and
 * biomaterial fields, hooks up validation and appends it to Samples. Every entry point except
 * PasteNewSamples turns any exception into an error message. DoBeforeExportSamples asks for
 * confirmation and then triggers the base class save.
 */
using Rotor.Process.Registration.View;
using Rotor.Process.Registration.Localization;
using DataAccess.Entities;
using System.Windows;
using System.Collections.Generic;
using System.ComponentModel;
using System;
using DataAccess.Providers;
using Microsoft.Win32;
using ControlLibrary.Popups;
using ControlLibrary.Popups.MessageBox;

namespace Rotor.Process.Registration.ViewModel
{
    /// <summary>
    /// Вспомогательный класс для обработки вставки новых образцов из ctrl+v
    /// </summary>
    public class vmAddSamplesFromCtrlV : vmSampleListWithCancel<viewAddSamplesFromCtrlV, Sample_Patient>
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public vmAddSamplesFromCtrlV()
        {
            DisplayName = AddSamplesFromCtrlVRes.ImportSamples;
            SamplesShowFromDate = DateTime.MinValue;
        }

        /// <summary>
        /// Событие отмены вставки образцов из буфера
        /// </summary>
        public void CancelPaste()
        {
            CloseCommand.Execute(null);
        }

        /// <summary>
        /// Событие вставки образцов из буфера
        /// </summary>
        public void PasteNewSamples()
        {
            // Получение данных из буфера обмена
            addImportedSamples(SamplesImport<Sample_Patient>.PasteNewSamples());
        }

        /// <summary>
        /// Requires a non-null list; an empty one returns before the progress dialog is touched.
        /// </summary>
        void addImportedSamples(IList<Sample_Patient> newSamples)
        {
            if (newSamples.Count == 0)
                return;

            try
            {
                // oldAnswer carries the user's last choice across iterations. It stays None until
                // the first duplicate; Retry makes every later duplicate skip silently, and Cancel
                // stops all further checks.
                MessageDialogResult oldAnswer = MessageDialogResult.None;
                
                // Добавление образцов к списку на добавление
                foreach (Sample_Patient edit_sample in newSamples)
                {
                    if (oldAnswer != MessageDialogResult.Cancel)
                    {
                        CancelMessageEventArgs cancel_args = new CancelMessageEventArgs();
                        // Id 0L is passed, so every listed sample with a non-zero id is a
                        // candidate; samples added by this import already carry negative ids, so
                        // duplicates within one import are caught too.
                        CheckupExistence(new SampleValidateInfo(edit_sample.Prefix,
                                edit_sample.Number,
                                edit_sample.Suffix,
                                edit_sample.CreatedOn,
                                0L,
                                cancel_args));

                        if (cancel_args.Cancel)
                        {
                            // Once Retry was chosen, duplicates are skipped without asking but
                            // still advance the progress bar.
                            if (oldAnswer == MessageDialogResult.Retry)
                            {
                                ProgressBarDialog.Value++;
                                continue;
                            }
                            // For a duplicate, No skips it and Retry skips it and all later
                            // duplicates. Cancel adds it and every later sample without checking,
                            // and any other answer adds it.
                            oldAnswer = MessageDialog.Show(string.Format(AddSamplesFromCtrlVRes.SampleExistsContinue, edit_sample.DisplayingFullId),
                            Properties.Resources.WelcomeText,
                            MessageDialogButton.YesYesToAllNoRetryCancel,
                            MessageBoxImage.Question);
                            if (oldAnswer == MessageDialogResult.No)
                            {
                                continue;
                            }
                            if (oldAnswer == MessageDialogResult.Retry)
                            {
                                // The progress dialog appears only once the questions stop,
                                // starting at this sample's position, e.g. index 3 of 10.
                                ProgressBarDialog.Show(newSamples.IndexOf(edit_sample), newSamples.Count);
                                continue;
                            }
                            if (oldAnswer == MessageDialogResult.Cancel)
                            {
                                ProgressBarDialog.Show(newSamples.IndexOf(edit_sample), newSamples.Count);
                            }
                        }
                    }

                    // Temporary ids count down from -1 (-1, -2, ...) using the base list's
                    // counter, so they stay unique and never equal the 0 passed in the duplicate
                    // check.
                    edit_sample.Id = nextSampleId--;
                    if (edit_sample.Patient != null)
                    {
                        // Patient fields are copied only when a patient is attached; otherwise the
                        // imported values stay as they are.
                        edit_sample.PatientInfo = edit_sample.Patient.Info;
                        edit_sample.PatientInfoEx = edit_sample.Patient.AdditionalInfo;
                        edit_sample.PatientExtId = edit_sample.Patient.ExternalId;
                    }
                    edit_sample.BiomaterialName = edit_sample.Biomaterial.Name;
                    // Subscribing before Validate makes this first validation, and every later
                    // one, run the same duplicate check.
                    edit_sample.OnValidate += CheckupExistence;
                    edit_sample.Validate();

                    // Добавление образца в список на добавление
                    Samples.Add(edit_sample);
                    ProgressBarDialog.Value++;
                }

                // Установка текущей записи
                MainContent.SamplesList.dgSamples.SelectedIndex = 0;
                // Row 0 of the whole grid is selected, which may be an older sample, since
                // imported samples are appended at the end.
                MainContent.SamplesList.dgSamples.BeginEdit();
                MainContent.SamplesList.dgSamples.EndInit();
            }
            finally
            {
                // Hidden in finally so a failure during import does not leave the progress dialog
                // open.
                ProgressBarDialog.Hide();
            }
        }

        /// <summary>
        /// Событие вставки образцов из буфера
        /// </summary>
        public void PasteNewSamplesEx()
        {
            // Получение данных из буфера обмена
            try
            {
                // Any exception, from parsing or from adding, is reported as bad clipboard data;
                // samples added before the failure stay in the list.
                addImportedSamples(SamplesImport<Sample_Patient>.PasteNewSamplesEx());
            }
            catch
            {
                Helpers.Shugar.ShowErrorMessage(AddSamplesFromCtrlVRes.IncorrectSampleDataExchangeBuffer);
            }
        }

        /// <summary>
        /// Событие загрузки данных из файла
        /// </summary>
        public void LoadNewSamples(string filename)
        {
            try
            {
                // As with the clipboard, samples added before a failure remain in the list.
                addImportedSamples(SamplesImport<Sample_Patient>.ReadNewSamples(filename));
            }
            catch
            {
                Helpers.Shugar.ShowErrorMessage(AddSamplesFromCtrlVRes.IncorrectSampleDataFile);
            }
        }

        /// <summary>
        /// Событие загрузки данных расширенного экспорта из файла
        /// </summary>
        public void LoadNewSamplesEx(string filename)
        {
            try
            {
                addImportedSamples(SamplesImport<Sample_Patient>.ReadNewSamplesEx(filename));
            }
            catch
            {
                Helpers.Shugar.ShowErrorMessage(AddSamplesFromCtrlVRes.IncorrectSampleDataFile);
            }
        }

        public override bool DoBeforeExportSamples()
        {
            // Samples are saved only on Yes, and the answer is returned either way.
            bool result = Helpers.Shugar.YesNoConfirm(AddSamplesFromCtrlVRes.SaveSamplesBeforeAction);
            if (result)
                SaveSamples();
            return result;
        }
    }
}
