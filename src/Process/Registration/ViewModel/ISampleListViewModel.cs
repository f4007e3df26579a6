/*
 * Declares sample-list operations for adding, editing and deleting samples, ordering methodics,
 * importing from Lis and exporting to a file. Boolean predicates let callers check availability
 * before acting, and two dates bound which samples are shown.
 */
using System;
using DataAccess.Entities;

namespace Rotor.Process.Registration.ViewModel
{
    public interface ISampleListViewModel
    {
        bool SampleActionCanExecute();
        bool OrderActionCanExecute();

        void AddSample();
        void EditSample();
        void DeleteSamples();

        void OrderMethodics();
        void DeleteOrder();

        DateTime SamplesShowFromDate { get; }
        DateTime SamplesShowToDate { get; }

        /// <summary>
        /// Editing follows a begin, then commit or cancel sequence, and commit reports success as a
        /// bool.
        /// </summary>
        bool SampleEditCommit(object s);
        void SampleEditBegin();
        void SampleEditCancel(object s);
        bool CanDoAnything();
        bool CanImportSampleFromLis();
        void ImportAllSamplesFromLis();
        void ImportSampleFromLis();
        void ExportSamplesToFile(string filename);
        bool CanExportSamplesToFile();
        bool DoBeforeExportSamples();
        void EditPatient(Patient patient);
    }

}
