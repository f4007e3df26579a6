using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Rotor.Process.Registration.View;
using Rotor.Process.Registration.ViewModel;
using DataAccess.Entities;
using DataAccess.Providers;
using SubSonic.DataProviders;
using SubSonic.Query;
using Utilities.DataVirtualization;
using Utilities.MVVM;
using Rotor.Localization;
using Rotor.Process.Registration.Localization;

namespace Rotor.Process.Registration.ViewModel
{
    class vmPatientList : MultiViewWorkspace<viewPatientList>
    {
        #region Переменные
        Patient selectedPatient;

        #region Конструкторы
        public vmPatientList()
        {
            // This subscription is removed in OnDispose; without that, the list would be kept
            // alive and refreshed after it closes.
            App.EventsManager.OnRefreshPersons += patientsRefresh;

            DisplayName = PatientListRes.PatientsText;
            // Patients are loaded on demand through data virtualization; Refresh reloads them
            // after external changes.
            Patients = new VirtualizingCollection<Patient>(new ItemsProvider<Patient>());
            SelectedPatients = new ObservableCollection<Patient>();
        }
        #endregion
        #endregion

        #region Свойства
        /// <summary>
        /// Список пациентов
        /// </summary>
        public VirtualizingCollection<Patient> Patients { get; private set; }
        /// <summary>
        /// Выделенный список пациентов
        /// </summary>
        public ObservableCollection<Patient> SelectedPatients { get; private set; }
        /// <summary>
        /// Выделенный пациент
        /// </summary>
        public Patient SelectedPatient
        {
            get { return selectedPatient; }
            set
            {
                if (value != selectedPatient)
                {
                    selectedPatient = value;
                    OnPropertyChanged("SelectedPatient");
                }
            }
        }
        #endregion

        #region Методы

        /// <summary>
        /// Функция регистрации нового пациента
        /// </summary>
        public void RegisterPerson()
        {
            // Переход в режим редактирования
            EditPatient(new Patient());
        }


        /// <summary>
        /// Функция редактирования выбранного пациента
        /// </summary>
        public void EditPerson()
        {
            EditPatient(SelectedPatient); // Redaktirovanie vibrannogo Patienta
        }

        #region команда PatientsCommand
        public bool PatientCommandCanExecute()
        {
            return (SelectedPatient != null);
        }
        #endregion
        #endregion


        #region Обработка событий
        /// <summary>
        /// Обработка события обновления списка пациентов
        /// </summary>
        protected void patientsRefresh(object sender, EventArgs e)
        {
            Patients.Refresh();
        }

        /// <summary>
        /// Обработка нажатия кнопки удаления выбранных пациентов
        /// </summary>
        public void DeletePatients()
        {
            // Nothing is changed unless the user confirms.
            if (Helpers.Shugar.YesNoConfirm(Rotor.Process.Registration.Localization.PatientListRes.ConfirmDeletePatientMessage))
            {
                foreach (var p in SelectedPatients)
                {
                    try
                    {
                        // The local copy gives the query lambdas a separate variable for each loop
                        // pass.
                        var pp = p;
                        // The samples are detached and the patient deleted in one transaction, so a
                        // failed delete leaves the samples linked.
                        using (SharedDbConnectionScope scope = new SharedDbConnectionScope(new ROTOR_DB_dboDB().Provider))
                        using (var transaction = scope.CurrentConnection.BeginTransaction())
                        {
                            // Открепление образцов от пациента
                            new Update<Sample>(new ROTOR_DB_dboDB().Provider).Set(SamplesTable.IdPatientColumn).EqualTo(null).Where<Sample>(o => o.IdPatient == pp.Id).Execute();
                            new Update<ArchivedSample>(new ROTOR_DB_dboDB().Provider).Set(ArchivedSamplesTable.IdPatientColumn).EqualTo(null).Where<ArchivedSample>(o => o.IdPatient == pp.Id).Execute();
                            // Удаление пациента
                            p.Delete();
                            transaction.Commit();
                        }
                    }
                    catch (Exception x)
                    {
                        // A failure affects only this patient; the loop goes on with the rest, and
                        // both refresh events fire afterwards in every case.
                        new CommonLib.UnknownException(x);
                        MessageBox.Show(x.Message);
                    }
                }
                // Обновление списка пациентов
                App.EventsManager.RefreshPersons(this);
                // Обновление списка образцов
                App.EventsManager.RefreshSamples(this);
            }
        }
        #endregion

        /// <summary>
        /// Вход в режим редактирования пациента
        /// </summary>
        /// <param name="patient"></param>
        protected void EditPatient(Patient patient)
        {
            ChangeContent(new vmPersonRegistration(patient));
        }

        /// <summary>
        /// Освобождение занятых ресурсов
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            // Отписка от событий
            App.EventsManager.OnRefreshPersons -= patientsRefresh;
        }
    }
}
