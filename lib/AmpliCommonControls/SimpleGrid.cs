using System;
using System.Windows;
using System.Windows.Controls;
using ControlLibrary.Popups.MessageBox;

namespace AmpliCommonControls
{
    // A view model of an editable list shown by SimpleGridView: the grid reports the selected row and the edit of a row.
    public interface ISimpleGridViewModel
    {
        object SelectedItem { get; set; }

        void BeginEdit();

        void CancelEdit();

        void EndEdit();

        event Action<string> ShowMessage;
    }

    // A grid that drives the ISimpleGridViewModel in its DataContext: selection, row edits (begin, commit, cancel)
    // and the model's messages.
    public class SimpleGridView : DataGrid
    {
        private object editingItem;

        public SimpleGridView()
        {
            DataContextChanged += OnDataContextChanged;
        }

        private ISimpleGridViewModel Model
        {
            get { return DataContext as ISimpleGridViewModel; }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldModel = e.OldValue as ISimpleGridViewModel;
            if (oldModel != null)
            {
                oldModel.ShowMessage -= MessageDialog.ShowInfo;
            }
            var newModel = e.NewValue as ISimpleGridViewModel;
            if (newModel != null)
            {
                newModel.ShowMessage += MessageDialog.ShowInfo;
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (Model != null)
            {
                Model.SelectedItem = SelectedItem;
            }
        }

        protected override void OnBeginningEdit(DataGridBeginningEditEventArgs e)
        {
            base.OnBeginningEdit(e);
            // raised for each cell; the model hears of the row once
            if (e.Cancel || Model == null || e.Row.Item == editingItem)
            {
                return;
            }
            editingItem = e.Row.Item;
            Model.SelectedItem = editingItem;
            Model.BeginEdit();
        }

        protected override void OnRowEditEnding(DataGridRowEditEndingEventArgs e)
        {
            base.OnRowEditEnding(e);
            if (e.Cancel || Model == null || e.Row.Item != editingItem)
            {
                return;
            }
            editingItem = null;
            Model.SelectedItem = e.Row.Item;
            if (e.EditAction == DataGridEditAction.Commit)
            {
                Model.EndEdit();
            }
            else
            {
                Model.CancelEdit();
            }
        }
    }
}
