using System;
using System.ComponentModel;
using System.Globalization;

namespace DataAccess.Enums
{
    // The codes stored in the int status columns of the entities.

    public enum MethodicStatus
    {
        NotActive = 0,
        Active = 1,
        Blocked = 2,
        Deactivated = 3
    }

    /// <summary>ReagentSerie.Status as the serie list shows it (2 and 3: expired).</summary>
    public enum SerieStatus
    {
        New = 0,
        Positive = 1,
        Invalid = 2,
        InvalidPositive = 3
    }

    /// <summary>ReagentSerie.Status as usable (0, 1) or not (2, 3).</summary>
    public enum ReagentSerieStatus
    {
        UnFinished = 0,
        Finished = 1,
        IsNotActive = 2,
        IsEvaluating = 3
    }

    public enum BiomaterialType
    {
        Simple = 1
    }

    /// <summary>DeviceTask.Status.</summary>
    public enum DeviceTaskStatus
    {
        InWork = 1
    }

    public enum DeviceStatus
    {
        Worked = 1
    }

    /// <summary>SampleOrder.Reason.</summary>
    public enum OrderRepeatReason
    {
        NoRepeat = 0,
        ExternalSelectionRepeat = 1
    }

    /// <summary>SampleOrder.Status.</summary>
    public enum OrderStatus
    {
        Accepted = 0,
        Processed = 1
    }

    /// <summary>SampleResult.ResultStatus; the second names are those of the exchange with the laboratory system.</summary>
    public enum ResultStatus
    {
        NotChecked = 0,
        Verify = 1,
        Successful = 1,
        Reject = 2,
        Rejected = 2,
        Rerun = 3,
        Repeated = 3
    }

    /// <summary>Patient.Sex.</summary>
    public enum Sex
    {
        Undefined = 0,
        Male = 1,
        Female = 2
    }

    /// <summary>DeviceTaskMethodic.Status: the run state of one methodic of a task.</summary>
    public enum DeviceTaskMethodicStatus
    {
        NotRun = 0,
        Done = 1,
        Error = 2
    }

    public class DeviceTaskMethodicStatusEnumConverter : EnumConverter
    {
        public DeviceTaskMethodicStatusEnumConverter()
            : base(typeof(DeviceTaskMethodicStatus))
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is DeviceTaskMethodicStatus)
            {
                switch ((DeviceTaskMethodicStatus)value)
                {
                    case DeviceTaskMethodicStatus.NotRun:
                        return "Не выполнено";
                    case DeviceTaskMethodicStatus.Done:
                        return "Выполнено";
                    case DeviceTaskMethodicStatus.Error:
                        return "Ошибка";
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}

namespace DataAccess
{
    public enum UserRights
    {
        User = 0,
        Administrator = 1
    }

    /// <summary>The logged-in user; rows saved are stamped with UserInfo.</summary>
    public static class Environment
    {
        static Environment()
        {
            UserInfo = "";
        }

        public static long UserId { get; set; }
        /// <summary>"Name (Login)".</summary>
        public static string UserInfo { get; set; }
        public static UserRights AccessLevel { get; set; }
    }
}

namespace DataAccess.DataAccess
{
    // The namespace is imported by the update classes; no type of it is used.
    internal static class DataAccessNamespace
    {
    }
}
