/*
 * Typed views of the manufacturer records in a work list from the LIS: a task record owns the
 * methodic records after it, and each methodic owns the patient records after it.
 * RotorAstmDeviceDriver builds both from parsed records and fills their lists while it reads a
 * message.
 */
using System.Collections.Generic;
using AstmLib.Records;
using RotorExternalDataExchange.ASTM.Records.AstmExtension;

namespace RotorExternalDataExchange.ASTM.Records
{
    // Work list (device task) sent by the LIS in manufacturer records:
    // M|n|DT|<task name>, then per methodic M|n|DM|<methodic code>|<reagent serie> followed by its P/O records.
    public class AstmDeviceTaskOrderRecord : AstmRecord
    {
        /// <summary>
        /// Field 3 of an M record; the driver compares it with this value to tell a task record
        /// from a methodic record.
        /// </summary>
        public const string SubType = "DT";

        public AstmDeviceTaskOrderRecord()
            : base("M")
        {
            SetField(3, SubType);
            Methodics = new List<AstmMethodicOrderRecord>();
        }

        /// <summary>
        /// Sets no subtype; the driver calls it only for records whose field 3 already reads DT.
        /// </summary>
        public AstmDeviceTaskOrderRecord(AstmRecord source)
            : base(source)
        {
            Methodics = new List<AstmMethodicOrderRecord>();
        }

        public string this[AstmDeviceTaskOrderRecordFields field]
        {
            get { return GetValue((int)field); }
            set { SetValue((int)field, value); }
        }

        public List<AstmMethodicOrderRecord> Methodics { get; private set; }
    }

    public class AstmMethodicOrderRecord : AstmRecord
    {
        public const string SubType = "DM";

        public AstmMethodicOrderRecord(AstmRecord source)
            : base(source)
        {
            AstmPatientRecords = new List<AstmPatientRecord>();
        }

        public string this[AstmMethodicOrderRecordFields field]
        {
            get { return GetValue((int)field); }
            set { SetValue((int)field, value); }
        }

        public List<AstmPatientRecord> AstmPatientRecords { get; private set; }
    }
}

namespace RotorExternalDataExchange.ASTM.Records.AstmExtension
{
    // Field codes as in AstmLib.Defines: field * 100 + component.
    public enum AstmDeviceTaskOrderRecordFields
    {
        /// <summary>
        /// 400 is field 4, component 0: the task name after the DT subtype.
        /// </summary>
        TaskIndex = 400
    }

    public enum AstmMethodicOrderRecordFields
    {
        /// <summary>
        /// The methodic code is in field 4 and the reagent serie in field 5.
        /// </summary>
        TestIndex = 400,
        ReagentCode = 500
    }
}
