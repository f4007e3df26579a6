/*
 * Gives UsabilityForCalibration values fixed display strings wherever this type converter is used
 * for them. Every other conversion is handed to the standard EnumConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Rotor.Process.Analysis.ViewModel
{
    /// <summary>
    /// Shows UsabilityForCalibration values by their Russian names.
    /// </summary>
    public class UsabilityForCalibrationEnumConverter : EnumConverter
    {
        public UsabilityForCalibrationEnumConverter() : base(typeof(UsabilityForCalibration))
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // The fixed texts apply only to conversions to string of an actual
            // UsabilityForCalibration value. Other targets, and any value outside the four cases,
            // fall through to the base converter.
            if (destinationType == typeof(string) && value is UsabilityForCalibration)
            {
                switch ((UsabilityForCalibration)value)
                {
                    case UsabilityForCalibration.No: return "Нет";
                    case UsabilityForCalibration.CanBe: return "Возможно";
                    case UsabilityForCalibration.Used: return "Используется";
                    case UsabilityForCalibration.HaveTo: return "Обязательно";
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
