using System;
using System.Collections.Generic;
using System.Globalization;
using AstmLib.Defines;

namespace AstmLib.Records
{
    /// <summary>
    /// The "H" record that opens every message. Field 2 holds the delimiter definition, and the
    /// constructor sets it, so every header carries it before any other field.
    /// </summary>
    public class AstmHeaderRecord : AstmRecord
    {
        public AstmHeaderRecord()
            : base("H")
        {
            SetField(2, AstmDelimiters.Default.Definition);
        }

        public string AccessPassword
        {
            get { return GetField(4); }
            set { SetField(4, value); }
        }

        public string SenderId
        {
            get { return GetField(5); }
            set { SetField(5, value); }
        }

        public string ReceiverId
        {
            get { return GetField(10); }
            set { SetField(10, value); }
        }

        // Processing ID "P" (production), version and the time the message was made.
        public static AstmHeaderRecord Create(string senderId, string receiverId, string accessPassword)
        {
            // The initializer fills fields 4, 5 and 10 before Create sets fields 12 to 14.
            var header = new AstmHeaderRecord { AccessPassword = accessPassword, SenderId = senderId, ReceiverId = receiverId };
            header.SetField(12, "P");
            header.SetField(13, "LIS2-A2");
            // Local time, 14 digits from year to second. The invariant culture keeps the digits
            // and calendar independent of the machine's settings.
            header.SetField(14, DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
            return header;
        }
    }

    public class AstmPatientRecord : AstmRecord
    {
        public AstmPatientRecord()
            : base("P")
        {
        }

        /// <summary>
        /// The enum value is the field position given to GetValue and SetValue.
        /// </summary>
        public string this[AstmPatientRecordFields field]
        {
            get { return GetValue((int)field); }
            set { SetValue((int)field, value); }
        }

        /// <summary>
        /// Null until assigned; nothing here creates the list.
        /// </summary>
        public List<AstmOrderRecord> Orders { get; set; }

        public string Surname
        {
            // Components of the patient name field: 1 is the surname, 2 the name, 3 the second
            // surname.
            get { return GetComponent(this[AstmPatientRecordFields.PatientName], 1); }
        }

        public string Name
        {
            get { return GetComponent(this[AstmPatientRecordFields.PatientName], 2); }
        }

        public string SecondSurname
        {
            get { return GetComponent(this[AstmPatientRecordFields.PatientName], 3); }
        }
    }

    public class AstmOrderRecord : AstmRecord
    {
        public AstmOrderRecord()
            : base("O")
        {
        }

        public string this[AstmOrderRecordFields field]
        {
            get { return GetValue((int)field); }
            set { SetValue((int)field, value); }
        }

        /// <summary>
        /// Null until assigned; nothing here creates the list.
        /// </summary>
        public List<AstmResultRecord> Results { get; set; }

        // Universal test ID "^^^code": the local code is the fourth component.
        public string TestCode
        {
            get { return GetComponent(this[AstmOrderRecordFields.UniversalTestID], 4); }
        }
    }

    public class AstmResultRecord : AstmRecord
    {
        public AstmResultRecord()
            : base("R")
        {
        }

        public string this[AstmResultRecordFields field]
        {
            get { return GetValue((int)field); }
            set { SetValue((int)field, value); }
        }
    }

    public class AstmQueryRecord : AstmRecord
    {
        public AstmQueryRecord()
            : base("Q")
        {
        }

        public string this[AstmQueryRecordFields field]
        {
            get { return GetValue((int)field); }
            set { SetValue((int)field, value); }
        }

        // Field 13, request information status: "O" asks for orders and demographics.
        public string StatusCode
        {
            get { return GetField(13); }
            set { SetField(13, value); }
        }
    }

    public class AstmCommentRecord : AstmRecord
    {
        public AstmCommentRecord()
            : base("C")
        {
        }
    }

    public class AstmTerminatorRecord : AstmRecord
    {
        public AstmTerminatorRecord()
            : base("L")
        {
        }

        // "N" normal end, "I" no information for the last query.
        public string TerminationCode
        {
            get { return GetField(3); }
            set { SetField(3, value); }
        }
    }
}
