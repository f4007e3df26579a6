using System.ComponentModel;

namespace Rotor.ASTM
{
    /// <summary>
    /// Values are shown through the attached type converter.
    /// </summary>
    [TypeConverter(typeof(E_AstmLogRecordTypeEnumConverter))]
    public enum E_AstmLogRecordType
    {
        /// <summary>
        /// Info is 0, so a default value means an information record.
        /// </summary>
        Info = 0,
        Error,
        UnknownError,
        Warning
    }

    public enum PatientSex
    {
        /// <summary>
        /// Male is 0, so an unset value reads as Male rather than Unknown.
        /// </summary>
        Male = 0,
        Female,
        Unknown
    }

    /// <summary>
    /// Результат методики
    /// </summary>
    [System.Flags]
    public enum MethodicResultFlags
    {
        /// <summary>
        /// Никакого результата
        /// </summary>
        None = 0x00,
        /// <summary>
        /// Отменённые задания
        /// </summary>
        RejectedOrders = 0x01,
        /// <summary>
        /// Нет результата измерений
        /// </summary>
        NoResults = 0x02,
        /// <summary>
        /// Отменённые результаты измерений
        /// </summary>
        RejectedResults = 0x04, 
        /// <summary>
        /// Повтор результата измерений
        /// </summary>
        Repeat = 0x08
    }
}
