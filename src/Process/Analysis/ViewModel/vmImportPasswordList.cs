/*
 * Shows the stored import passwords as an editable grid of ImportPassword objects. Removing an
 * item from Entities deletes it from storage at once through the CollectionChanged handler. Edits
 * go through BeginEdit, CancelEdit and EndEdit on the selected item, and EndEdit saves only when
 * the item reports no Error. A snapshot taken at construction is compared with Entities when the
 * workspace closes. If anything differs, the user is reminded to import methodics.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using AmpliCommonControls;
using DataAccess.Entities;
using ControlLibrary.Popups.MessageBox;
using System.ComponentModel;
using Rotor.Process.Admin.Localization;
using Utilities.MVVM;
using Rotor.Process.Admin.View;

namespace Rotor.Process.Analysis.ViewModel
{
    public class vmImportPasswordList : MultiViewWorkspace<viewImportPasswordList>, ISimpleGridViewModel
    {
        public ObservableCollection<ImportPassword> Entities { get; private set; }
        public string EntityHeader
        {
            get { return ImportPasswordListRes.Codes; }
        }
        public string Comments
        {
            get { return ImportPasswordListRes.Comments; }
        }

        public ObjectRelayCommand DeleteCommand { get; private set; }

        /// <summary>
        /// Filled by a second ImportPassword.All() call after Entities is populated. It is used
        /// only for the comparison on close.
        /// </summary>
        private List<ImportPassword> OldEntities { get; set; }

        public vmImportPasswordList()
        {
            DisplayName = ImportPasswordListRes.Codes;
            Entities = new ObservableCollection<ImportPassword>();
            // Subscribing before the initial fill is harmless because the handler acts only on
            // Remove.
            Entities.CollectionChanged += OnEntitiesCollectionChanged;

            // Delete is enabled only while the selection is an ImportPassword.
            DeleteCommand = new ObjectRelayCommand(o => Delete(), o => SelectedPass != null);

            foreach (ImportPassword item in ImportPassword.All())
                Entities.Add(item);
            OldEntities = ImportPassword.All().ToList();
        }

        /// <summary>
        /// Each removed item is deleted from storage by its Id. Other actions are ignored,
        /// including a Reset from Clear, which carries no OldItems and so deletes nothing.
        /// </summary>
        private static void OnEntitiesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    foreach (ImportPassword pass in e.OldItems)
                    {
                        ImportPassword.Delete(o => o.Id == pass.Id);
                    }
                    break;
            }
        }

        private void Delete()
        {
            Entities.Remove(SelectedPass);
        }

        protected override void OnRequestClose()
        {
            // A change is detected when the counts differ, when Except finds items on either side
            // that are missing from the other (using ImportPassword's own equality), or when an
            // item with the same Id has a different DeployPassword. For example, deleting one of
            // three items gives counts of 2 and 3, so the message is shown.
            if(OldEntities.Count != Entities.Count
                || Entities.Except(OldEntities).Count() > 0
                || OldEntities.Except(Entities).Count() > 0
                || OldEntities.Any(o=>Entities.Any(x=>x.Id == o.Id && x.DeployPassword != o.DeployPassword)))
            {
                MessageDialog.ShowInfo(ImportPasswordListRes.DontForgetToImportMethodicsMessage);
            }
            base.OnRequestClose();
        }

        /// <summary>
        /// This is null when nothing is selected or the selection is not an ImportPassword. The
        /// edit methods below use it without a check, so they require a selected ImportPassword.
        /// </summary>
        private ImportPassword SelectedPass { get { return SelectedItem as ImportPassword; } }
        public object SelectedItem { get; set; }

        public void BeginEdit()
        {
            SelectedPass.BeginEdit();
        }

        public void CancelEdit()
        {
            SelectedPass.CancelEdit();
        }

        public void EndEdit()
        {
            SelectedPass.EndEdit();
            // When Error is set, the edited values stay in memory and are not saved.
            if (SelectedPass.Error == null)
                SelectedPass.Save();
        }

        public event Action<string> ShowMessage;
    }
}
