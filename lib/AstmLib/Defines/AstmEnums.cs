/*
 * Enumerations shared by the ASTM code: field codes that address parts of records, the physical
 * layer and TCP mode chosen in the link settings, and the report flags of an order.
 */
using System;

namespace AstmLib.Defines
{
    // Field codes: E1394 field number * 100 + component number (0 = the whole field).

    public enum AstmPatientRecordFields
    {
        PatientIdentifier = 300,
        ReferenceIdentifier = 400,
        PatientName = 600,
        BirthDateAndTime = 800,
        Sex = 900
    }

    public enum AstmOrderRecordFields
    {
        SampleID = 300,
        UniversalTestID = 500,
        OrderDateAndTime = 700,
        SpecimenCollectionDateAndTime = 800,
        SpecimenCollectorID = 1100,
        SpecimenReceivedDateAndTime = 1500,
        SpecimenDescriptor = 1600,
        DemoOrderFacility = 1900,
        /// <summary>
        /// 2502 is field 25, component 2.
        /// </summary>
        InstrumentSection_2 = 2502,
        ReportTypes = 2600
    }

    public enum AstmResultRecordFields
    {
        Index = 300,
        Result = 400,
        Units = 500,
        StatusRecord = 900,
        Operator = 1100
    }

    public enum AstmQueryRecordFields
    {
        PidStarStarSampleId = 300,
        /// <summary>
        /// Component 2 of field 3, while 300 addresses the whole field.
        /// </summary>
        Pid3PatientIdList = 302,
        PidStarStarDate = 700
    }

    public enum E_AstmPhysicalLayer
    {
        TcpIp = 0,
        Serial = 1
    }

    public enum E_TcpIpMode
    {
        Client = 0,
        Server = 1
    }

    /// <summary>
    /// Bit flags that can be combined; ReportTypesConverter writes each set flag as its letter.
    /// </summary>
    [Flags]
    public enum ReportTypes
    {
        None = 0,
        NotFinal = 0x01,
        IsAnswerToAQuery = 0x02,
        CancelledAnalyze = 0x04,
        NoResults = 0x08,
        RejectedResults = 0x10,
        Repeat = 0x20
    }
}
