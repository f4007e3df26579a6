/*
 * Lets the user pick a UI culture from a supplied list, starting at the current thread's UI
 * culture. Apply copies the selection into ConfirmedLanguage and closes; closing another way
 * leaves ConfirmedLanguage unchanged, so a caller can tell a confirmation apart by it.
 */
using System.Collections.Generic;
using Utilities.MVVM;
using Rotor.View;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using System.Resources;
using Rotor.Helpers;

namespace Rotor.ViewModel
{
    public class vmLanguageSelect : MultiViewWorkspace<viewLanguageSelect>
    {
        #region Свойства

        public ObservableCollection<CultureInfo> AvailableLanguages { get; private set; }

        public CultureInfo SelectedLanguage { get; set; }

        public CultureInfo ConfirmedLanguage { get; set; }

        #endregion Свойства

        #region Конструкторы

        public vmLanguageSelect(IEnumerable<CultureInfo> availableLanguages)
        {
            AvailableLanguages = new ObservableCollection<CultureInfo>(availableLanguages);
            // The current culture is preselected even if it is not among AvailableLanguages.
            SelectedLanguage = Thread.CurrentThread.CurrentUICulture;
        }

        #endregion Конструкторы

        #region Команды

        public ObjectRelayCommand ApplyCommand
        {
            get
            {
                // A new command is built on each read; Apply is enabled only while a language is
                // selected.
                return new ObjectRelayCommand
                    (
                        (o) => { Apply(); },
                        (o) => { return (SelectedLanguage != null); }
                    );
            }
        } 

        #endregion Команды

        private void Apply()
        {
            ConfirmedLanguage = SelectedLanguage;
            this.CloseCommand.Execute(null);
        }
    }
}
