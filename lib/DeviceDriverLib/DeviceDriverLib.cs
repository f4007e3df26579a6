using System;

namespace DeviceDriverLib
{
    // Thrown by a device driver that cannot start; Caption is the title of the error shown.
    public class DriverInitializationException : Exception
    {
        public DriverInitializationException(string message, string caption)
            : base(message)
        {
            Caption = caption;
        }

        public string Caption { get; private set; }
    }

    // The editable calculation settings of one channel; SettingsString is their stored form.
    public interface ICalculationSettings
    {
        string SettingsString { get; set; }
    }

    // A detection channel of a device model: Designation is what methodics and settings store,
    // Name what the screens show.
    public class DeviceChannel
    {
        public DeviceChannel(string designation, string name)
        {
            Designation = designation;
            Name = name;
        }

        public string Designation { get; private set; }
        public string Name { get; private set; }
    }

    // A sample holder a device model can run (a rotor or a plate).
    public class DeviceUnit
    {
        public DeviceUnit(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
