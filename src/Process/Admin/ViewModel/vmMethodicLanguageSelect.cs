/*
 * Runs a small dialog where the user picks one of two languages for a methodic description. The
 * two selection flags are kept mutually exclusive. ApplyCommand becomes available once either flag
 * is set. Apply stores the choice in IsMethodicEnglish and then closes the workspace through
 * CloseCommand.
 */
using MethodicDescriptionLib;
using Utilities.MVVM;
using Rotor.Process.Admin.View;

namespace Rotor.Process.Admin.ViewModel
{
    public class vmMethodicLanguageSelect : MultiViewWorkspace<viewMethodicLanguageSelect>
    {
        public MethodicDescription Methodic { get; private set; }

        private bool isFirstLanguageSelected;
        /// <summary>
        /// Setting this to true clears the other flag through its backing field, not its setter,
        /// and raises change notifications for both. Setting it to false leaves the other flag
        /// alone, so both flags can be false at once.
        /// </summary>
        public bool IsFirstLanguageSelected
        {
            get { return isFirstLanguageSelected; }
            set
            {
                if (isFirstLanguageSelected != value)
                {
                    isFirstLanguageSelected = value;
                    if (value)
                    {
                        isSecondLanguageSelected = false;
                        OnPropertyChanged<vmMethodicLanguageSelect>(o => o.IsSecondLanguageSelected);
                    }
                    OnPropertyChanged<vmMethodicLanguageSelect>(o => o.IsFirstLanguageSelected);
                }
            }
        }

        private bool isSecondLanguageSelected;
        public bool IsSecondLanguageSelected
        {
            get { return isSecondLanguageSelected; }
            set
            {
                if (isSecondLanguageSelected != value)
                {
                    isSecondLanguageSelected = value;
                    if (value)
                    {
                        isFirstLanguageSelected = false;
                        OnPropertyChanged<vmMethodicLanguageSelect>(o => o.IsFirstLanguageSelected);
                    }
                    OnPropertyChanged<vmMethodicLanguageSelect>(o => o.IsSecondLanguageSelected);
                }
            }
        }

        /// <summary>
        /// Set by Apply to true for the first language and false for the second. It stays null
        /// unless Apply runs or a caller sets it.
        /// </summary>
        public bool? IsMethodicEnglish { get; set; }

        public vmMethodicLanguageSelect(MethodicDescription methodic)
        {
            Methodic = methodic;
        }

        public ObjectRelayCommand ApplyCommand
        {
            get {
                // A new command is built on every get. It can execute only while one of the two
                // languages is selected.
                return new ObjectRelayCommand(o => Apply(), o => IsFirstLanguageSelected || IsSecondLanguageSelected);
            }
        }

        private void Apply()
        {
            // The first language is the one recorded as English.
            IsMethodicEnglish = IsFirstLanguageSelected;
            CloseCommand.Execute(null);
        }
    }
}
