/*
 * A popup dialog model opened through Show. The view binds TillDate, capped by MaxDate, and
 * ArchiveCommand. Archive sends the end of the chosen day to DataBaseArchiver.ArchiveData and then
 * closes the dialog.
 */
using System;
using ControlLibrary.Popups;
using Rotor.Helpers;
using Rotor.Process.Admin.DataBaseArchiver;
using Rotor.Process.Admin.View;
using Utilities.MVVM;

namespace Rotor.Process.Admin.ViewModel
{
    /// <summary>
    /// Asks the date up to which the data is moved to the archive tables, then archives it.
    /// </summary>
    public class vmDatabaseCleanup : MultiViewWorkspace<viewDatabaseCleanup>
    {
        public vmDatabaseCleanup()
        {
            DisplayName = DataBaseArchiverRes.DataBaseArchiveMessage;
            // The default cutoff is the same calendar day one year back.
            TillDate = DateTime.Today.AddYears(-1);
        }

        public DateTime TillDate { get; set; }

        public DateTime MaxDate
        {
            get { return DateTime.Today; }
        }

        private ObjectRelayCommand archiveCommand;

        public ObjectRelayCommand ArchiveCommand
        {
            // Created on first read and then reused.
            get { return archiveCommand ?? (archiveCommand = new ObjectRelayCommand(o => Archive())); }
        }

        public static void Show()
        {
            PopupDialog.Show(new vmDatabaseCleanup());
        }

        public void Archive()
        {
            try
            {
                // The chosen date is pushed to its last tick: any time on day D becomes D
                // 23:59:59.9999999. This makes the cutoff cover all of day D.
                DataBaseArchiver.DataBaseArchiver.ArchiveData(TillDate.Date.AddDays(1).AddTicks(-1));
            }
            catch (Exception ex)
            {
                // An error is shown and swallowed, so the dialog below closes after a failure as
                // well as after success.
                Shugar.ShowErrorMessage(ex.Message);
            }
            CloseCommand.Execute(null);
        }
    }
}
