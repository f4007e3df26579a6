/*
 * The settings listed in Names are copied into a dictionary, and the view edits that copy through
 * the string indexer. Settings.Default is untouched until Save. Save first converts every value
 * and writes only when all of them convert. It then updates the import schema flags, reruns the
 * setup calls and reports a changed culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Rotor.ASTM;
using Rotor.Helpers;
using Rotor.Process.Admin.View;
using Rotor.Properties;
using Utilities.MVVM;

namespace Rotor.Process.Admin.ViewModel
{
    /// <summary>
    /// Edits the settings of the program. The view binds the values by name ([SettingName]); Save checks and stores
    /// them, then sets the program up again: sample id control, import columns, device models and the LIS link.
    /// </summary>
    public class vmParametersEdit : MultiViewWorkspace<viewParametersEdit>
    {
        /// <summary>
        /// Each name must be a property of Settings.Default. Both the constructor and Save look
        /// every one of them up, and a missing name throws.
        /// </summary>
        private static readonly string[] Names =
        {
            "ShowPatient", "SamplePrefixLen", "SampleIdLen", "SamplePostfixLen", "OldSamplesIgnoreLastDays",
            "NeedToFillMethodicPositions", "UseBarcodeScanner", "UsePrefix", "UseSuffix", "AutoGeneratePrefixForSampleRegistration",
            "SerieIsOverIgnoredDays", "SerieStatusCheckPeriod", "FilterDataByUser", "DefaultAuthorizedResultsViewPeriod",
            "MethodicFilesPath", "RotorGeneResultsPath", "BackupPath", "ResultReportsPath", "LogFilesPath", "TechSupportEmail",
            "IsLisDataExchangeActivated", "AstmSenderId", "AstmReceiverId", "AstmAccessPassword", "AstmMode", "AstmPhysicalLayer",
            "AstmTcpIpMode", "AstmIpAddress", "AstmPortNumber", "AstmComPortName", "AstmEncoding", "AstmDoPing", "CurrentCultureInfo"
        };

        /// <summary>
        /// Working copies keyed by setting name. Edits land here, not in Settings.Default.
        /// </summary>
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public vmParametersEdit()
        {
            DisplayName = Menu.RotorUserMenuRes.SettingsText;
            foreach (string name in Names)
                values[name] = Settings.Default[name];
            SaveCommand = new ObjectRelayCommand(o => Save());
        }

        public object this[string name]
        {
            // Only the names in Names are filled, so any other key throws KeyNotFoundException.
            get { return values[name]; }
            set
            {
                values[name] = value;
                // "Item[]" is the property name WPF uses for indexer bindings, so every
                // [SettingName] binding reads its value again.
                OnPropertyChanged("Item[]");
            }
        }

        public IEnumerable<CultureInfo> Cultures
        {
            // Each read builds a new array with new CultureInfo objects; the invariant culture
            // comes first.
            get { return new[] { CultureInfo.InvariantCulture, new CultureInfo("ru-RU"), new CultureInfo("en-US") }; }
        }

        public string SelectLanguageText
        {
            get { return Resources.SelectLanguageEditText; }
        }

        public ICommand SaveCommand { get; private set; }

        /// <summary>
        /// Converts every value to its setting's type (a wrong one is reported and nothing is stored), stores them
        /// and applies the changes.
        /// </summary>
        public bool Save()
        {
            var converted = new Dictionary<string, object>();
            foreach (string name in Names)
            {
                Type type = Settings.Default.Properties[name].PropertyType;
                object value = values[name];
                try
                {
                    // Nulls and values already of the setting's type pass through unchanged.
                    // Anything else, such as text typed in the view, goes through
                    // Convert.ChangeType with the current culture. For example, "1,5" becomes 1.5
                    // for a double only under a culture whose decimal separator is a comma.
                    converted[name] = value == null || type.IsInstanceOfType(value)
                        ? value
                        : Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
                }
                catch (Exception)
                {
                    Shugar.ShowErrorMessage(string.Format(Localization.AdminRes.InvalidSettingValueMessage, name, value));
                    // Stopping at the first bad value makes the save all-or-nothing: nothing has
                    // been written to the settings yet, and the partial dictionary is dropped.
                    return false;
                }
            }

            var settings = Settings.Default;
            // The old flags and culture are read before the copy loop overwrites them, so changes
            // can be detected afterwards.
            bool usePrefix = settings.UsePrefix, useSuffix = settings.UseSuffix;
            object culture = settings.CurrentCultureInfo;
            foreach (var pair in converted)
                settings[pair.Key] = pair.Value;
            // The import schema is told only about flags that actually changed, and only when a
            // schema exists.
            if (settings.SampleImportSchema != null)
            {
                if (usePrefix != settings.UsePrefix)
                    settings.SampleImportSchema.EnableSamplePrefix(settings.UsePrefix);
                if (useSuffix != settings.UseSuffix)
                    settings.SampleImportSchema.EnableSamplePostfix(settings.UseSuffix);
            }
            settings.Save();

            // These calls run after the new values are stored and saved.
            App.InitIdControl();
            App.ReSetupDeviceModels();
            LisDataExchangeDriver.ReStartIfNeeded();
            // A changed culture only brings up the restart notice; nothing here switches the
            // running culture.
            if (!Equals(culture, settings.CurrentCultureInfo))
                Shugar.ShowInfoMessage(Resources.RebootMessage);
            CloseCommand.Execute(null);
            return true;
        }
    }
}
