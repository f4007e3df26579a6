using System;
using System.Text;

namespace MethodicDescriptionLib.Publication
{
    // Text for a Code 128 barcode font (code set B): start character, data, check character,
    // stop character. Symbol value v is drawn by character v + 32, or v + 100 from 95 on;
    // value 0 by character 194.
    public static class Code128
    {
        private const int StartB = 104;
        private const int Stop = 106;

        public static string Encode(string data)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            var result = new StringBuilder(data.Length + 3);
            result.Append(Symbol(StartB));
            int sum = StartB;
            for (int i = 0; i < data.Length; i++)
            {
                char c = data[i];
                if (c < ' ' || c > '~')
                    throw new ArgumentException(string.Format("Character '{0}' cannot be encoded in Code 128 B.", c), "data");
                int value = c - ' ';
                sum += value * (i + 1);
                result.Append(Symbol(value));
            }
            result.Append(Symbol(sum % 103));
            result.Append(Symbol(Stop));
            return result.ToString();
        }

        private static char Symbol(int value)
        {
            if (value == 0)
                return (char)194;
            return (char)(value < 95 ? value + 32 : value + 100);
        }
    }
}
