using System.Collections.Generic;
using System.Text;
using AstmLib.Defines;
using AstmLib.Records;

namespace AstmLib.Messages
{
    // One E1394 message: header, body, terminator. Orders sit in their patient, results in their order.
    public class AstmMessage
    {
        public AstmMessage()
        {
            Body = new List<AstmRecord>();
        }

        public AstmHeaderRecord Header { get; set; }

        // Top-level records in order: patients (with their orders), queries, manufacturer records.
        public List<AstmRecord> Body { get; private set; }

        public AstmTerminatorRecord Terminator { get; set; }

        // Records separated by CR; sequence numbers are given here.
        public string Build()
        {
            // The header comes first and goes out as built.
            var lines = new List<string> { Header.Build() };
            int topSeq = 0;
            foreach (var record in Body)
            {
                // Sequence numbers overwrite any set by the caller. Top-level records count 1, 2,
                // … across all kinds; orders restart at 1 in each patient and results in each
                // order.
                record.SetField(2, (++topSeq).ToString());
                lines.Add(record.Build());
                var patient = record as AstmPatientRecord;
                if (patient == null || patient.Orders == null)
                {
                    continue;
                }
                int orderSeq = 0;
                foreach (var order in patient.Orders)
                {
                    order.SetField(2, (++orderSeq).ToString());
                    lines.Add(order.Build());
                    if (order.Results == null)
                    {
                        continue;
                    }
                    int resultSeq = 0;
                    foreach (var result in order.Results)
                    {
                        result.SetField(2, (++resultSeq).ToString());
                        lines.Add(result.Build());
                    }
                }
            }
            // Without a terminator, an "N" one is added; its sequence number is always 1.
            var terminator = Terminator ?? new AstmTerminatorRecord { TerminationCode = "N" };
            terminator.SetField(2, "1");
            lines.Add(terminator.Build());
            var sb = new StringBuilder();
            foreach (var line in lines)
            {
                // Every record ends with CR, the last one too, which SplitIntoFrames uses to cut
                // records into frames.
                sb.Append(line).Append('\r');
            }
            return sb.ToString();
        }

        // Every message in the text, each read with the delimiters its own header declares.
        public static List<AstmMessage> Parse(string text)
        {
            var messages = new List<AstmMessage>();
            AstmMessage current = null;
            AstmDelimiters delimiters = null;
            AstmPatientRecord patient = null;
            AstmOrderRecord order = null;
            // Splitting on both CR and LF makes CRLF endings produce empty lines, which are
            // skipped.
            foreach (var line in text.Split('\r', '\n'))
            {
                if (line.Length == 0)
                {
                    continue;
                }
                if (line[0] == 'H')
                {
                    // Each header declares its own delimiters. When none can be read, lines up to
                    // the next header are ignored.
                    delimiters = AstmDelimiters.FromHeader(line);
                    if (delimiters == null)
                    {
                        current = null;
                        continue;
                    }
                    current = new AstmMessage { Header = (AstmHeaderRecord)AstmRecord.Parse(line, delimiters) };
                    messages.Add(current);
                    patient = null;
                    order = null;
                    continue;
                }
                // Lines before the first header or after a terminator are skipped.
                if (current == null)
                {
                    continue;
                }
                var record = AstmRecord.Parse(line, delimiters);
                if (record is AstmPatientRecord)
                {
                    patient = (AstmPatientRecord)record;
                    patient.Orders = new List<AstmOrderRecord>();
                    order = null;
                    current.Body.Add(patient);
                }
                else if (record is AstmOrderRecord)
                {
                    order = (AstmOrderRecord)record;
                    order.Results = new List<AstmResultRecord>();
                    // An order with no preceding patient is kept at top level.
                    if (patient != null)
                    {
                        patient.Orders.Add(order);
                    }
                    else
                    {
                        current.Body.Add(order);
                    }
                }
                else if (record is AstmResultRecord)
                {
                    // A result with no preceding order is dropped.
                    if (order != null)
                    {
                        order.Results.Add((AstmResultRecord)record);
                    }
                }
                else if (record is AstmTerminatorRecord)
                {
                    current.Terminator = (AstmTerminatorRecord)record;
                    // The terminator closes the message; later lines wait for the next header.
                    current = null;
                }
                else if (!(record is AstmCommentRecord))
                {
                    // A manufacturer record starts a new group: patients after it are not nested in earlier ones.
                    if (!(record is AstmQueryRecord))
                    {
                        patient = null;
                        order = null;
                    }
                    // A query keeps the current patient and order, so O and R records after it
                    // still join the earlier patient.
                    current.Body.Add(record);
                }
            }
            return messages;
        }
    }
}
