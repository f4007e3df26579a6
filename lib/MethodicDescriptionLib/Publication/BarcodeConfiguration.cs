using System;
using System.Globalization;
using MethodicDescriptionLib.Enums;

namespace MethodicDescriptionLib.Publication
{
    public class BarcodeValue
    {
        public BarcodeValue(BarcodeValueSystemType systemType, object value)
        {
            SystemType = systemType;
            Value = value;
        }

        public BarcodeValueSystemType SystemType { get; private set; }

        // long for MethodicId, DateTime for ReagentDate, string otherwise.
        public object Value { get; private set; }
    }

    // Reads the barcodes on a reagent lot label. Each barcode is a list of fields joined by ';'
    // and ends with one check digit. A field is a letter and its value:
    //   M<methodic id>   D<expiry date yyyyMMdd>   S<lot number>   P<n>=<value of lot parameter n, from 1>
    // The fields of a label may be spread over several barcodes.
    public static class BarcodeConfiguration
    {
        private const char FieldSeparator = ';';

        // Gives MethodicId, ReagentDate, SerieValue, then the serieValuesCount lot parameters in
        // their order; an element stays null when no barcode holds that field. Bad data throws.
        public static BarcodeValue[] GetValues(string[] barcodes, int serieValuesCount)
        {
            if (barcodes == null)
                throw new ArgumentNullException("barcodes");
            var values = new BarcodeValue[3 + serieValuesCount];
            foreach (string barcode in barcodes)
            {
                if (BarcodeControlSum(barcode) != 0)
                    throw new FormatException(string.Format("Barcode \"{0}\" fails its check digit.", barcode));
                string content = barcode.Substring(0, barcode.Length - 1);
                foreach (string field in content.Split(new[] { FieldSeparator }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int index;
                    BarcodeValue value = ParseField(field, serieValuesCount, out index);
                    if (values[index] != null)
                        throw new FormatException(string.Format("Barcode field \"{0}\" is repeated.", field));
                    values[index] = value;
                }
            }
            return values;
        }

        private static BarcodeValue ParseField(string field, int serieValuesCount, out int index)
        {
            string text = field.Substring(1);
            switch (field[0])
            {
                case 'M':
                    index = 0;
                    return new BarcodeValue(BarcodeValueSystemType.MethodicId, long.Parse(text, NumberStyles.None, CultureInfo.InvariantCulture));
                case 'D':
                    index = 1;
                    return new BarcodeValue(BarcodeValueSystemType.ReagentDate, DateTime.ParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture));
                case 'S':
                    index = 2;
                    return new BarcodeValue(BarcodeValueSystemType.SerieValue, text);
                case 'P':
                    int separator = text.IndexOf('=');
                    int number = separator > 0 ? int.Parse(text.Substring(0, separator), NumberStyles.None, CultureInfo.InvariantCulture) : 0;
                    if (number < 1 || number > serieValuesCount)
                        throw new FormatException(string.Format("Barcode field \"{0}\" names no lot parameter.", field));
                    index = 2 + number;
                    return new BarcodeValue(BarcodeValueSystemType.SerieParameter, text.Substring(separator + 1));
                default:
                    throw new FormatException(string.Format("Barcode field \"{0}\" is unknown.", field));
            }
        }

        // Character codes weighted 1, 3, 1, ... from the right end, modulo 10: 0 for a barcode
        // whose last digit checks the rest. An empty barcode gives -1.
        public static int BarcodeControlSum(string barcode)
        {
            if (string.IsNullOrEmpty(barcode))
                return -1;
            int sum = 0;
            for (int i = barcode.Length - 1, weight = 1; i >= 0; i--, weight = 4 - weight)
            {
                sum += barcode[i] * weight;
            }
            return sum % 10;
        }
    }
}
