/*
 * Shows and edits the stored settings of one device, chosen by identifier, through bindable
 * properties that read and write a single held settings object. Assigning SelectedIdentifier
 * fetches that device's settings from the settings manager, replaces the held object and refreshes
 * every binding. Save writes the held object back under the selected identifier, and ResetForAll
 * deletes all user settings and reloads the first identifier. Edits are not written anywhere until
 * Save, and switching identifiers replaces the held object, so unsaved edits are no longer held
 * here.
 */
using System;
using Caliburn.Micro;
using Jaldalix.OxLogger;
using Jaldalix.OxSettingsManager;
using Jaldalix.WireBender.Models;

namespace Jaldalix.WireBender.ViewModels
{
    /// <summary>
    /// Edits one device's stored settings at a time. Changes reach the controllers only after
    /// reconnecting.
    /// </summary>
    public class StepMotorSettingsViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Supplies the identifier list and each device's settings, and receives both Save and
        /// ResetForAll.
        /// </summary>
        private readonly SettingsManager<DeviceSettings> _deviceSettingsManager;

        /// <summary>
        /// Every property getter and setter goes through this object, so setters change only the
        /// settings of the currently selected device.
        /// </summary>
        private DeviceSettings _currentDeviceSettings;
        private String _selectedIdentifier;

        public Byte Address
        {
            get { return _currentDeviceSettings.Address; }
            set
            {
                _currentDeviceSettings.Address = value;
                NotifyOfPropertyChange(() => Address);
            }
        }

        public String SelectedIdentifier
        {
            get { return _selectedIdentifier; }
            set
            {
                _selectedIdentifier = value;
                NotifyOfPropertyChange(() => SelectedIdentifier);
                // Runs on every assignment, even of the same identifier, so the settings are
                // fetched from the manager each time.
                UpdateCurrentDeviceSettings(value);
            }
        }

        public Int32 Current
        {
            get { return _currentDeviceSettings.MotorSettings.Current; }
            set
            {
                // In an unchecked context, values outside 0..65535 wrap: 70000 becomes 4464 and -1
                // becomes 65535.
                _currentDeviceSettings.MotorSettings.Current = (UInt16) value;
                NotifyOfPropertyChange(() => Current);
            }
        }

        public Int32 Frequency
        {
            get { return _currentDeviceSettings.MotorSettings.DefaultFrequency; }
            set
            {
                // Same wrapping UInt16 cast as Current.
                _currentDeviceSettings.MotorSettings.DefaultFrequency = (UInt16) value;
                NotifyOfPropertyChange(() => Frequency);
            }
        }

        public Int32 Acceleration
        {
            get { return _currentDeviceSettings.MotorSettings.Acceleration; }
            set
            {
                // Same wrapping UInt16 cast as Current.
                _currentDeviceSettings.MotorSettings.Acceleration = (UInt16) value;
                NotifyOfPropertyChange(() => Acceleration);
            }
        }

        /// <summary>
        /// Stored as given, with no cast or range check, unlike the UInt16-backed properties.
        /// </summary>
        public Double StartFrequencyRatio
        {
            get { return _currentDeviceSettings.MotorSettings.StartFrequencyRatio; }
            set
            {
                _currentDeviceSettings.MotorSettings.StartFrequencyRatio = value;
                NotifyOfPropertyChange(() => StartFrequencyRatio);
            }
        }

        public Double EndFrequencyRatio
        {
            get { return _currentDeviceSettings.MotorSettings.EndFrequencyRatio; }
            set
            {
                _currentDeviceSettings.MotorSettings.EndFrequencyRatio = value;
                NotifyOfPropertyChange(() => EndFrequencyRatio);
            }
        }

        public Int32 MaxFrequency
        {
            get { return _currentDeviceSettings.MotorSettings.MaxFrequency; }
            set
            {
                // Same wrapping UInt16 cast as Current.
                _currentDeviceSettings.MotorSettings.MaxFrequency = (UInt16) value;
                NotifyOfPropertyChange(() => MaxFrequency);
            }
        }

        /// <summary>
        /// Filled once in the constructor and not refreshed later, so Identifiers[0] in ResetForAll
        /// is the same first identifier the constructor selected.
        /// </summary>
        public BindableCollection<String> Identifiers { get; set; }

        public StepMotorSettingsViewModel(SettingsManager<DeviceSettings> deviceSettingsManager)
        {
            _deviceSettingsManager = deviceSettingsManager;

            // Placeholder until the SelectedIdentifier assignment below loads the stored settings.
            _currentDeviceSettings = new DeviceSettings();
            Identifiers = new BindableCollection<String>();
            Identifiers.AddRange(deviceSettingsManager.AvailableIds);
            // Throws if the manager reports no identifiers.
            SelectedIdentifier = Identifiers[0];
        }

        public void Save()
        {
            // Writes only the selected device's object; stored settings of other identifiers are
            // left as they were.
            _deviceSettingsManager.SaveUserSettings(_currentDeviceSettings, SelectedIdentifier);
            Log.Write("Настройки сохранены. Для применения настроек необходимо выполнить переподключение");
        }

        public void ResetForAll()
        {
            // Runs before the reload below, so the first device's settings are read back after the
            // deletion and any unsaved edits in the view are dropped.
            _deviceSettingsManager.DeleteAllUserSettings();
            // Reassigning reloads the now-default settings of the first device into the view.
            SelectedIdentifier = Identifiers[0];
            Log.Write("Настройки сборошены на значения по умолчанию для всех устройств. Для применения настроек необходимо выполнить переподключение");
        }

        private void UpdateCurrentDeviceSettings(String id)
        {
            _currentDeviceSettings = _deviceSettingsManager.GetSettings(id);
            // An empty property name refreshes every binding, since the whole settings object was
            // replaced.
            NotifyOfPropertyChange(String.Empty);
        }
    }
}
