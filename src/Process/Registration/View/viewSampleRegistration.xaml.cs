/*
 * Code-behind for a sample registration view bound to a vmSampleRegistration. It follows
 * DataContext changes so the current view model alone has this view subscribed to
 * SampleAlreadyExists, and on that event it warns the user, outlines the id input in red and
 * returns focus to its id field. Save is enabled only while a view model is present and reports it
 * can save.
 */
using System.Windows;
using Rotor.Process.Registration.Localization;
using Rotor.Process.Registration.ViewModel;
using System.Windows.Media;
using Rotor.Properties;

namespace Rotor.Process.Registration.View
{
    public partial class viewSampleRegistration
    {
        public viewSampleRegistration()
        {
            InitializeComponent();
            // When prefixes are generated automatically, the prefix input of sic is disabled.
            if (Settings.Default.AutoGeneratePrefixForSampleRegistration)
            {
                sic.IsPrefixEnabled = false;
            }
            DataContextChanged += viewSampleRegistration_DataContextChanged;
        }

        void viewSampleRegistration_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribes from the old view model before subscribing to the new one, so a
            // replaced view model no longer triggers this view's warning.
            if (e.OldValue != null)
            {
                ((vmSampleRegistration)e.OldValue).SampleAlreadyExists -= viewSampleRegistration_SampleAlreadyExists;
            }
            if (DataContext != null)
            {
                ((vmSampleRegistration)DataContext).SampleAlreadyExists += viewSampleRegistration_SampleAlreadyExists;
            }
        }

        void viewSampleRegistration_SampleAlreadyExists()
        {
            MessageBox.Show(SampleRegistrationRes.SampleAlreadyExistsWarning, Properties.Resources.WelcomeText);
            // The red border remains after the warning; this view never resets it.
            sicBorder.BorderBrush = Brushes.Red;
            sicBorder.BorderThickness = new Thickness(1, 1, 1, 1);
            sic.SetFocusToIdField();
        }

        public bool EditPatientRow
        {
            set
            {
                // Only false has an effect, collapsing PatientRow to zero height; true leaves the
                // row unchanged.
                if (value == false)
                {
                    PatientRow.Height = new GridLength(0);
                }
            }
        }

        private void ViewSampleRegistration_OnLoaded(object sender, RoutedEventArgs e)
        {
            sic.SetFocusToIdField();
        }

        private void Save_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = DataContext != null && ((vmSampleRegistration)DataContext).OnSaveSampleCanExecute();
        }

        private void Save_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Moves focus off the input fields before saving, which in WPF pushes a focus-bound
            // pending edit to the view model first.
            btnSave.Focus();
            ((vmSampleRegistration)DataContext).OnSaveSampleExecute();
        }

        private void Cancel_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ((vmSampleRegistration)DataContext).OnCancelSaveSampleExecute();
        }
 
    }
}
