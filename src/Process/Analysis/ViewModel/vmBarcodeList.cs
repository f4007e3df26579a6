using System;
using System.Collections.ObjectModel;
using System.Linq;
using MethodicDescriptionLib.Publication;
using Rotor.Helpers;
using Rotor.Process.Analysis.View;
using Rotor.Properties;
using Utilities.MVVM;

namespace Rotor.Process.Analysis.ViewModel
{
    /// <summary>
    /// Entry of the barcodes of a reagent serie with a scanner: each code is checked (not empty, control sum, not
    /// twice) before it is listed; Enter hands the list to BarcodesEntered, which returns whether it was taken.
    /// </summary>
    public class vmBarcodeList : MultiViewWorkspace<viewBarcodeList>
    {
        private string currentBarcode;

        public vmBarcodeList(string methodicName)
        {
            DisplayName = methodicName;
            MethodicName = methodicName;
            Barcodes = new ObservableCollection<string>();
        }

        public event Func<string[], bool> BarcodesEntered;
        public event Action ChangeToManualView;
        public event Action OnClose;

        public string MethodicName { get; private set; }

        public ObservableCollection<string> Barcodes { get; private set; }

        public string CurrentBarcode
        {
            get { return currentBarcode; }
            set
            {
                currentBarcode = value;
                OnPropertyChanged("CurrentBarcode");
            }
        }

        /// <summary>
        /// Lists the scanned code; a wrong one is reported and not listed. The entry field is cleared either way.
        /// </summary>
        public bool AddBarcode()
        {
            string code = (CurrentBarcode ?? "").Trim();
            CurrentBarcode = "";
            if (code.Length == 0)
            {
                Shugar.ShowErrorMessage(Resources.StringError);
                return false;
            }
            if (Barcodes.Contains(code))
            {
                Shugar.ShowErrorMessage(Resources.DuplicateBarcodeErrorMesage);
                return false;
            }
            if (BarcodeConfiguration.BarcodeControlSum(code) != 0)
            {
                Shugar.ShowErrorMessage(Resources.ControlSumError);
                return false;
            }
            Barcodes.Add(code);
            return true;
        }

        public void RemoveBarcode(string code)
        {
            Barcodes.Remove(code);
        }

        public bool CanEnter()
        {
            return Barcodes.Count > 0;
        }

        public void Enter()
        {
            if (BarcodesEntered != null && BarcodesEntered(Barcodes.ToArray()))
                CloseCommand.Execute(null);
        }

        public void EnterManually()
        {
            if (ChangeToManualView != null)
                ChangeToManualView();
        }

        public void Cancel()
        {
            if (OnClose != null)
                OnClose();
        }
    }
}
