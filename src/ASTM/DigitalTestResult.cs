/*
 * Parses result text into an optional comparison sign and a number, and writes it back in
 * invariant form. Parce is the only way to build an instance, because the constructor is private,
 * and it returns null instead of throwing.
 */
using System;
using System.Globalization;

namespace CalculationLib
{
    // A numeric test result as stored in SampleResultSet.ResultValue: an optional "<", ">", "<=" or ">="
    // and a number (point or comma as decimal separator).
    public class DigitalTestResult
    {
        private DigitalTestResult(string relation, double value)
        {
            Relation = relation;
            Value = value;
        }

        public string Relation { get; private set; }
        public double Value { get; private set; }

        // Null when the text holds no number.
        public static DigitalTestResult Parce(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            string s = text.Trim();
            string relation = "";
            // Two-character signs must be tried first; otherwise "<=5" would match "<" and leave
            // "=5", which fails to parse.
            foreach (var r in new[] { "<=", ">=", "<", ">" })
            {
                if (s.StartsWith(r, StringComparison.Ordinal))
                {
                    relation = r;
                    s = s.Substring(r.Length).Trim();
                    break;
                }
            }
            double value;
            // Commas become points before invariant parsing, so "1,5" and "1.5" both give 1.5. A
            // text with both, such as "1,000.5", turns into "1.000.5" and gives null.
            if (!double.TryParse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return null;
            }
            return new DigitalTestResult(relation, value);
        }

        public override string ToString()
        {
            return Relation + Value.ToString("G", CultureInfo.InvariantCulture);
        }
    }
}
