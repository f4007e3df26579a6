/*
 * Turns a ReportTypes value into the text of the order record's report-type field, listing the
 * letter of each set flag. Any other conversion goes to the base TypeConverter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace AstmLib.Defines
{
    // Report types as the O record carries them (field 26), several joined with the repeat delimiter.
    public class ReportTypesConverter : TypeConverter
    {
        /// <summary>
        /// The table's order fixes the output order; each entry is a single bit.
        /// </summary>
        private static readonly KeyValuePair<ReportTypes, string>[] codes =
        {
            new KeyValuePair<ReportTypes, string>(ReportTypes.NotFinal, "P"),
            new KeyValuePair<ReportTypes, string>(ReportTypes.IsAnswerToAQuery, "Q"),
            new KeyValuePair<ReportTypes, string>(ReportTypes.CancelledAnalyze, "X"),
            new KeyValuePair<ReportTypes, string>(ReportTypes.NoResults, "I"),
            new KeyValuePair<ReportTypes, string>(ReportTypes.RejectedResults, "R"),
            new KeyValuePair<ReportTypes, string>(ReportTypes.Repeat, "C")
        };

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is ReportTypes)
            {
                var flags = (ReportTypes)value;
                var parts = new List<string>();
                foreach (var code in codes)
                {
                    // Example: NotFinal | Repeat gives "P\C" with the default repeat delimiter;
                    // None matches no entry and gives an empty string.
                    if ((flags & code.Key) == code.Key)
                    {
                        parts.Add(code.Value);
                    }
                }
                // Uses the default delimiters, not those a received header declared.
                return string.Join(AstmDelimiters.Default.Repeat.ToString(), parts);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
