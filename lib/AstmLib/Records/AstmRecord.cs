using System.Collections.Generic;
using System.Text;
using AstmLib.Defines;

namespace AstmLib.Records
{
    // One E1394 record. Values are kept with the default delimiters: '^' between components, '\' between repeats.
    public class AstmRecord
    {
        /// <summary>
        /// Element 0 is field 1, the record type; element 1 is field 2, the sequence number.
        /// </summary>
        private readonly List<string> fields = new List<string>();

        public AstmRecord(string recordType)
        {
            fields.Add(recordType);
        }

        /// <summary>
        /// Copies the field list, so SetField on the copy leaves the source alone.
        /// </summary>
        protected AstmRecord(AstmRecord source)
        {
            fields.AddRange(source.fields);
        }

        public string RecordType
        {
            get { return fields[0]; }
        }

        // E1394 numbering: field 1 is the record type, field 2 the sequence number.
        public string GetField(int number)
        {
            // Numbers outside the record give an empty string, never an exception.
            return number >= 1 && number <= fields.Count ? fields[number - 1] ?? "" : "";
        }

        public void SetField(int number, string value)
        {
            // Setting past the end pads with empty fields. A number below 1 throws.
            while (fields.Count < number)
            {
                fields.Add("");
            }
            fields[number - 1] = value ?? "";
        }

        // code = field * 100 + component (0: the whole field).
        protected string GetValue(int code)
        {
            // Example: code 2502 reads field 25, component 2.
            string field = GetField(code / 100);
            int component = code % 100;
            if (component == 0)
            {
                return field;
            }
            return GetComponent(field, component);
        }

        protected void SetValue(int code, string value)
        {
            int number = code / 100;
            int component = code % 100;
            if (component == 0)
            {
                SetField(number, value);
                return;
            }
            // The other components are kept, and missing ones are padded. Example: component 3 of
            // "A" gives "A", "", then the value.
            var parts = new List<string>(GetField(number).Split(AstmDelimiters.Default.Component));
            while (parts.Count < component)
            {
                parts.Add("");
            }
            parts[component - 1] = value ?? "";
            SetField(number, string.Join(AstmDelimiters.Default.Component.ToString(), parts));
        }

        public static string GetComponent(string field, int component)
        {
            var parts = (field ?? "").Split(AstmDelimiters.Default.Component);
            return parts.Length >= component ? parts[component - 1] : "";
        }

        public string Build()
        {
            var d = AstmDelimiters.Default;
            var sb = new StringBuilder();
            // Empty fields at the end of a record are not sent.
            int count = fields.Count;
            // Field 1 and field 2, type and sequence number, are always written, even when empty.
            while (count > 2 && string.IsNullOrEmpty(fields[count - 1]))
            {
                count--;
            }
            for (int i = 0; i < count; i++)
            {
                if (i > 0)
                {
                    sb.Append(d.Field);
                }
                // The header's second field is the delimiter definition itself.
                sb.Append(this is AstmHeaderRecord && i == 1 ? fields[i] : Escape(fields[i], d));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Only the escape and field characters are escaped. Component and repeat characters stay
        /// as delimiters, because values already hold the default ones.
        /// </summary>
        private static string Escape(string value, AstmDelimiters d)
        {
            var sb = new StringBuilder();
            foreach (char c in value ?? "")
            {
                if (c == d.Escape)
                {
                    sb.Append(d.Escape).Append('E').Append(d.Escape);
                }
                else if (c == d.Field)
                {
                    sb.Append(d.Escape).Append('F').Append(d.Escape);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        // Turns a value written with the declared delimiters into the default ones, decoding escape sequences.
        private static string Unescape(string value, AstmDelimiters d)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (c == d.Escape)
                {
                    // A known sequence is decoded and unknown ones are copied as they stand. An
                    // escape character with no closing one is treated as ordinary text.
                    int end = value.IndexOf(d.Escape, i + 1);
                    if (end > i)
                    {
                        string seq = value.Substring(i + 1, end - i - 1);
                        switch (seq)
                        {
                            case "F": sb.Append(d.Field); break;
                            case "S": sb.Append(d.Component); break;
                            case "R": sb.Append(d.Repeat); break;
                            case "E": sb.Append(d.Escape); break;
                            default: sb.Append(value, i, end - i + 1); break;
                        }
                        i = end;
                        continue;
                    }
                }
                // Delimiters declared by the sender are mapped to the defaults so that
                // GetComponent can split on them.
                if (c == d.Component)
                {
                    sb.Append(AstmDelimiters.Default.Component);
                }
                else if (c == d.Repeat)
                {
                    sb.Append(AstmDelimiters.Default.Repeat);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        public static AstmRecord Parse(string line, AstmDelimiters d)
        {
            // Fields are split on the field delimiter the header declared.
            var parts = line.Split(d.Field);
            AstmRecord record;
            switch (parts[0])
            {
                case "H": record = new AstmHeaderRecord(); break;
                case "P": record = new AstmPatientRecord(); break;
                case "O": record = new AstmOrderRecord(); break;
                case "R": record = new AstmResultRecord(); break;
                case "Q": record = new AstmQueryRecord(); break;
                case "C": record = new AstmCommentRecord(); break;
                case "L": record = new AstmTerminatorRecord(); break;
                // Unknown record types are kept under their own type letter; Parse in AstmMessage
                // treats them as manufacturer records.
                default: record = new AstmRecord(parts[0]); break;
            }
            for (int i = 1; i < parts.Length; i++)
            {
                // The header's delimiter field is replaced with the default definition, matching
                // the default delimiters the values now use.
                record.SetField(i + 1, record is AstmHeaderRecord && i == 1 ? AstmDelimiters.Default.Definition : Unescape(parts[i], d));
            }
            return record;
        }
    }
}
