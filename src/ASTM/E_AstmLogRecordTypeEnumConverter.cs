/*
 * Turns E_AstmLogRecordType values into display text looked up in the application resources under
 * "E_AstmLogRecordType_" plus the value name, for the culture passed in. Every other conversion is
 * left to the base EnumConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Rotor.Properties;

namespace Rotor.ASTM
{
    // Shows E_AstmLogRecordType values by their resource texts (E_AstmLogRecordType_<name>).
    public class E_AstmLogRecordTypeEnumConverter : EnumConverter
    {
        public E_AstmLogRecordTypeEnumConverter()
            : base(typeof(E_AstmLogRecordType))
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is E_AstmLogRecordType)
            {
                string name = value.ToString();
                // When the resource has no such key, the plain enum name is shown instead.
                return Resources.ResourceManager.GetString("E_AstmLogRecordType_" + name, culture) ?? name;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
