/*
 * Lets the user edit per-channel calculation settings for one task methodic in a popup and keeps
 * them in an XML file at the path from DeviceTaskManager.GetUserProcSettingsFilePath. The
 * constructor loads CalculationParameters from that file when it parses, or otherwise copies the
 * methodic's channel settings. Each description is wrapped in a vmChannelSettingsEdit that holds a
 * device-created editor. Apply copies edited strings back into the same description objects that
 * calculationParameters holds, then writes the file or deletes it. Show returns the parameters
 * only when Apply ran.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using ControlLibrary.Popups;
using DataAccess.Entities;
using DeviceDriverLib;
using DeviceHighDriverLib.Helpers;
using MethodicDescriptionLib;
using Rotor.Process.Analysis.Localization;
using Utilities.MVVM;

namespace Rotor.Process.Analysis.ViewModel
{
    public class vmCalculationParameters : MultiViewWorkspace<Rotor.Process.Analysis.View.viewCalculationParameters>
    {
        public ObservableCollection<vmChannelSettingsEdit> ChannelsSettings { get; set; }

        /// <summary>
        /// The flag is stored in calculationParameters, so it is serialized with the channel list.
        /// </summary>
        public bool UseUserCalculationParameters
        {
            get { return calculationParameters.UseUserCalculationParameters; }
            set
            {
                calculationParameters.UseUserCalculationParameters = value;
                OnPropertyChanged("UseUserCalculationParameters");
            }
        }

        CalculationParameters calculationParameters = new CalculationParameters();
        string dataFileName;  // для запоминания имени файла с настройками, по которому определяется сериализовано ли что-то для данного анализа
        /// <summary>
        /// Value right after loading; CanApply compares against it to detect that the user toggled
        /// the option.
        /// </summary>
        bool useUserCalculationParametersOriginalValue;
        /// <summary>
        /// Set only by Apply; Show reads it after the dialog call returns.
        /// </summary>
        bool isApplyed = false;
        
        public static CalculationParameters Show(DeviceTaskMethodic taskMethodic, DeviceModel deviceInfo)
        {
            vmCalculationParameters vm = new vmCalculationParameters(taskMethodic, deviceInfo);
            PopupDialog.ShowMinimized(vm);
            // A null result means Apply had not run when ShowMinimized returned.
            if (vm.isApplyed)
            {
                return vm.calculationParameters;
            }
            else
                return null;
        }

        private vmCalculationParameters(DeviceTaskMethodic taskMethodic, DeviceModel deviceInfo)
        {
            DisplayName = string.Format("{0} - {1}", DeviceTaskResultsRes.CalculationParametersText, taskMethodic.Methodic.ShortName);
            dataFileName = DeviceTaskManager.GetUserProcSettingsFilePath(taskMethodic);

            ChannelsSettings = new ObservableCollection<vmChannelSettingsEdit>();
            // A file that exists and deserializes turns user parameters on, overriding whatever
            // flag it stored; a missing or unreadable file falls to the methodic defaults below.
            if (DeserializeDataIfExists())
            {
                UseUserCalculationParameters = true;
                // The edit view models get the very description objects held in the list, so
                // values Apply writes through ch.ChannelSettings end up in what SerializeData
                // writes.
                foreach (ChannelSettingsDescription chSettings in calculationParameters.ChannelSettingsDescriptionList)
                {
                    ChannelsSettings.Add(new vmChannelSettingsEdit(chSettings, deviceInfo));
                }
            }
            else
            {
                UseUserCalculationParameters = false;
                // The methodic's settings become the starting point; they reach the file only if
                // the user turns user parameters on and applies.
                calculationParameters.ChannelSettingsDescriptionList = new List<ChannelSettingsDescription>();
                foreach (ChannelSetting cs in taskMethodic.Methodic.ChannelSettings)
                {
                    ChannelSettingsDescription d = CreateChannelSettingsDescription(cs);
                    calculationParameters.ChannelSettingsDescriptionList.Add(d);
                    ChannelsSettings.Add(new vmChannelSettingsEdit(d, deviceInfo));
                }
            }
            // Taken after the branch above, so it is true exactly when a saved file was loaded.
            useUserCalculationParametersOriginalValue = UseUserCalculationParameters;
        }

        ChannelSettingsDescription CreateChannelSettingsDescription(ChannelSetting cs)
        {
            if (cs == null)
                return null;
            ChannelSettingsDescription d = new ChannelSettingsDescription()
            {
                Id = cs.Id,
                ChannelName = cs.ChannelName,
                CalculationSettings = cs.CalculationSettings
            };
            d.ResetToNonChanged();
            return d;
        }

        ObjectRelayCommand applyCommand;

        public ObjectRelayCommand ApplyCommand
        {
            get
            {
                if (applyCommand == null) applyCommand = new ObjectRelayCommand(o => Apply(), o => CanApply());
                return applyCommand;
            }
        }

        void Apply()
        {
            // Switching user parameters off deletes the saved file, so the next dialog starts
            // again from the methodic's settings.
            if (!UseUserCalculationParameters)
            {
                if (File.Exists(dataFileName))
                    File.Delete(dataFileName);
            }
            else
            {
                foreach (vmChannelSettingsEdit ch in ChannelsSettings)
                {
                    // Channels without an editor are left alone; for the others the editor's
                    // string is copied back only when it differs from the stored one.
                    if (ch.CalculationSettings != null)
                        if (!ch.ChannelSettings.CalculationSettings.Equals(ch.CalculationSettings.SettingsString))
                            ch.ChannelSettings.CalculationSettings = ch.CalculationSettings.SettingsString;
                }
                SerializeData();
            }
            CloseCommand.Execute(null);
            isApplyed = true;
        }

        /// <summary>
        /// Enabled when the flag differs from its loaded value, or whenever user parameters are on,
        /// since channel edits are not tracked; disabled only when the option was off and still is.
        /// Example: a loaded file gives an original value of true, and unticking makes the values
        /// differ, so Apply is enabled and will delete the file.
        /// </summary>
        bool CanApply()
        {
            if (UseUserCalculationParameters != useUserCalculationParametersOriginalValue)
            {
                return true;
            }
            else
            {
                if (UseUserCalculationParameters)
                    return true;
                else
                    return false;
            }
        }

        void SerializeData()
        {
            // FileMode.Create truncates an existing file, so each save replaces the previous
            // settings entirely.
            using (FileStream fs = new FileStream(dataFileName, FileMode.Create))
            {
                XmlSerializer xs = new XmlSerializer(typeof(CalculationParameters));
                xs.Serialize(fs, calculationParameters);
            }
        }

        bool DeserializeDataIfExists()
        {
            if (!File.Exists(dataFileName)) return false;
            try
            {
                using (FileStream fs = new FileStream(dataFileName, FileMode.Open))
                using (XmlReader reader = XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(CalculationParameters));
                    // The field is replaced only after Deserialize succeeds, so a failed read
                    // leaves the default empty instance in place.
                    calculationParameters = (CalculationParameters)xs.Deserialize(reader);
                }
                return true;
            }
            catch
            {
                // Any I/O or format error counts as no saved data, and the constructor falls back
                // to the methodic's settings.
                return false;
            }
        }
    }

    /// <summary>
    /// Pairs one channel description, shared by reference with the parent's list, with a
    /// device-resolved display name and an optional settings editor.
    /// </summary>
    public class vmChannelSettingsEdit : ViewModelBase
    {
        private MethodicDescriptionLib.ChannelSettingsDescription channelSettings;
        private ICalculationSettings calculationSettings;
        private string channelName;

        public vmChannelSettingsEdit(ChannelSettingsDescription channelSettings, DeviceModel deviceInfo)
        {
            this.channelSettings = channelSettings;

            // The stored ChannelName is a designation; the device turns it into the name shown in
            // the list.
            channelName = deviceInfo.GetChannelNameByDesignation(channelSettings.ChannelName);

            updateCalculationSettings(deviceInfo);
        }

        public ICalculationSettings CalculationSettings
        {
            get { return calculationSettings; }
            set
            {

                calculationSettings = value;
                OnPropertyChanged<vmChannelSettingsEdit>(o => o.CalculationSettings);
            }
        }

        public string ChannelName
        {
            get
            {
                return channelName;
            }
            set
            {
                channelName = value;
                OnPropertyChanged<vmChannelSettingsEdit>(o => o.ChannelName);
            }
        }

        public ChannelSettingsDescription ChannelSettings
        {
            get { return channelSettings; }
            set { channelSettings = value; }
        }

        /// <summary>
        /// The device creates the editor and may return null, in which case Apply skips this
        /// channel; otherwise the editor starts from the channel's current settings string.
        /// </summary>
        protected void updateCalculationSettings(DeviceModel deviceInfo)
        {
            if (deviceInfo != null)
            {
                CalculationSettings = deviceInfo.CreateSettingsViewModel();
                if (CalculationSettings != null)
                {
                    CalculationSettings.SettingsString = channelSettings.CalculationSettings;
                }
            }
            else
            {
                CalculationSettings = null;
            }
        }
    }

    public class CalculationParameters
    {
        public bool UseUserCalculationParameters { get; set; }

        public List<MethodicDescriptionLib.ChannelSettingsDescription> ChannelSettingsDescriptionList { get; set; }

        /// <summary>
        /// Copies each description into a new ChannelSetting in list order; the list must be set,
        /// since iterating a null list throws NullReferenceException.
        /// </summary>
        public List<ChannelSetting> GetChannelSettings()
        {
            List<ChannelSetting> list = new List<ChannelSetting>();
            foreach (ChannelSettingsDescription d in ChannelSettingsDescriptionList)
            {
                ChannelSetting cs = new ChannelSetting()
                {
                    Id = d.Id,
                    ChannelName = d.ChannelName,
                    CalculationSettings = d.CalculationSettings
                };
                list.Add(cs);
            }
            return list;
        }
    }
}
