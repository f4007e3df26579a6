// Stand-in for the WPF Toolkit DataGrid (Microsoft.Windows.Controls): net48's own DataGrid, raising the edit events with the toolkit's argument types.
using System;
using System.Windows.Controls;
using SystemDataGrid = System.Windows.Controls.DataGrid;

namespace Microsoft.Windows.Controls
{
    public enum DataGridEditAction
    {
        Cancel,
        Commit
    }

    public class DataGridBeginningEditEventArgs : EventArgs
    {
        public DataGridBeginningEditEventArgs(DataGridRow row)
        {
            Row = row;
        }

        public DataGridRow Row { get; private set; }
    }

    public class DataGridCellEditEndingEventArgs : EventArgs
    {
        public DataGridCellEditEndingEventArgs(DataGridRow row, DataGridEditAction editAction)
        {
            Row = row;
            EditAction = editAction;
        }

        public DataGridRow Row { get; private set; }

        public DataGridEditAction EditAction { get; private set; }
    }

    public class DataGrid : SystemDataGrid
    {
        private bool initPending;

        // The toolkit raised these two with its own argument types; they hide the framework's events.
        public new event EventHandler<DataGridBeginningEditEventArgs> BeginningEdit;

        public new event EventHandler<DataGridCellEditEndingEventArgs> CellEditEnding;

        protected override void OnBeginningEdit(System.Windows.Controls.DataGridBeginningEditEventArgs e)
        {
            var handler = BeginningEdit;
            if (handler != null)
            {
                handler(this, new DataGridBeginningEditEventArgs(e.Row));
            }
            base.OnBeginningEdit(e);
        }

        protected override void OnCellEditEnding(System.Windows.Controls.DataGridCellEditEndingEventArgs e)
        {
            var handler = CellEditEnding;
            if (handler != null)
            {
                var action = e.EditAction == System.Windows.Controls.DataGridEditAction.Commit
                    ? DataGridEditAction.Commit
                    : DataGridEditAction.Cancel;
                handler(this, new DataGridCellEditEndingEventArgs(e.Row, action));
            }
            base.OnCellEditEnding(e);
        }

        public override void BeginInit()
        {
            initPending = true;
            base.BeginInit();
        }

        // The toolkit grid let EndInit pass without a BeginInit (the paste screen calls it so).
        public override void EndInit()
        {
            if (initPending)
            {
                initPending = false;
                base.EndInit();
            }
        }
    }
}
