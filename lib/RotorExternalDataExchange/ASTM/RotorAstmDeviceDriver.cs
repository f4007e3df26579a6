/*
 * Builds Rotor's ASTM messages to the LIS and turns received messages into events. Initialize must
 * run first: every outgoing message gets a header made from SenderId, ReceiverId and
 * AccessPassword, and incoming messages are checked against the same password. OnMessagesReceived
 * reads each message body in order. DT task records, the DM methodic records after them and the
 * patient records after each methodic become one work list, while queries and stand-alone patient
 * records each become their own event. Events are collected for each message and raised only after
 * its whole body has been read.
 */
using System;
using System.Collections.Generic;
using AstmLib;
using AstmLib.Defines;
using AstmLib.Hardware;
using AstmLib.Messages;
using AstmLib.Records;
using RotorExternalDataExchange.ASTM.Records;

namespace RotorExternalDataExchange.ASTM
{
    // Rotor's side of the LIS exchange: queries for orders and work lists, results, information messages.
    public class RotorAstmDeviceDriver : AstmDriver
    {
        /// <summary>
        /// Sent by RequestDeviceTask as M|n|RQDT|&lt;barcode&gt;, with the subtype in field 3 and
        /// the barcode in field 4.
        /// </summary>
        public const string RequestDeviceTaskType = "RQDT";
        public const string RotorInfoType = "RI";

        public event Action<AstmPatientRecord> OrderReceived;
        public event Action<AstmQueryRecord> QueryReceived;
        public event Action<AstmDeviceTaskOrderRecord> DeviceTaskOrderReceived;

        public string ReceiverId { get; private set; }
        public string SenderId { get; private set; }
        public string AccessPassword { get; private set; }
        public E_AstmMode Mode { get; private set; }

        public void Initialize(string receiverId, string senderId, string accessPassword, ASTMHardwareDriver hardwareDriver, E_AstmMode mode, IAstmLogger log)
        {
            // Nulls become empty strings, so headers never carry null and the password check can
            // test Length; an empty password turns that check off.
            ReceiverId = receiverId ?? "";
            SenderId = senderId ?? "";
            AccessPassword = accessPassword ?? "";
            HardwareDriver = hardwareDriver;
            Mode = mode;
            Logger = log;
        }

        private AstmMessage NewMessage(params AstmRecord[] body)
        {
            var message = new AstmMessage { Header = AstmHeaderRecord.Create(SenderId, ReceiverId, AccessPassword) };
            message.Body.AddRange(body);
            return message;
        }

        /// <summary>
        /// The starting range goes to field 3, for example "ALL" or "^" plus a barcode, which puts
        /// the barcode in the second component.
        /// </summary>
        private static AstmQueryRecord Query(string startingRange)
        {
            var query = new AstmQueryRecord { StatusCode = "O" };
            query.SetField(3, startingRange);
            return query;
        }

        public void RequestAllSamples()
        {
            Send(NewMessage(Query("ALL")));
        }

        public void RequestSample(string barcode)
        {
            Send(NewMessage(Query("^" + barcode)));
        }

        public void RequestDeviceTask(string barcode)
        {
            var request = new AstmRecord("M");
            request.SetField(3, RequestDeviceTaskType);
            request.SetField(4, barcode);
            Send(NewMessage(request));
        }

        public void SendRotorInfo(AstmRotorInfoCodes code, string content)
        {
            var info = new AstmRecord("M");
            info.SetField(3, RotorInfoType);
            info.SetField(4, code.ToString());
            info.SetField(5, content);
            Send(NewMessage(info));
        }

        public void SendResults(List<AstmPatientRecord> patients)
        {
            // All records go in one message, in list order.
            Send(NewMessage(patients.ToArray()));
        }

        // "No information for the last query" (L.3 = I).
        public void SendEmptyReplyForQuery(AstmQueryRecord query)
        {
            Log(AstmLogLevel.Info, string.Format("No data for query {0}", query[AstmQueryRecordFields.PidStarStarSampleId]));
            // The message has a header and no body, only a terminator with code I.
            var message = NewMessage();
            message.Terminator = new AstmTerminatorRecord { TerminationCode = "I" };
            Send(message);
        }

        protected override void OnMessagesReceived(List<AstmMessage> messages)
        {
            foreach (var message in messages)
            {
                // Only checked when Rotor has a password of its own; a message that fails the
                // check raises no events at all.
                if (AccessPassword.Length > 0 && message.Header.AccessPassword != AccessPassword)
                {
                    Log(AstmLogLevel.Error, "Message with a wrong access password ignored");
                    continue;
                }
                // Reset for each message, so a work list never continues into the next message.
                AstmDeviceTaskOrderRecord task = null;
                AstmMethodicOrderRecord methodic = null;
                var events = new List<Action>();
                foreach (var record in message.Body)
                {
                    if (record.RecordType == "M")
                    {
                        if (record.GetField(3) == AstmDeviceTaskOrderRecord.SubType)
                        {
                            task = new AstmDeviceTaskOrderRecord(record);
                            // Cleared so that patient records after a new DT are not added to the
                            // previous task's last methodic.
                            methodic = null;
                            // The closure needs its own copy, because task is reassigned when a
                            // later DT arrives and the deferred event would otherwise get that
                            // later task.
                            var t = task;
                            events.Add(() => DeviceTaskOrderReceived?.Invoke(t));
                        }
                        else if (record.GetField(3) == AstmMethodicOrderRecord.SubType && task != null)
                        {
                            // A DM record is only taken after a DT in the same message; a DM with
                            // no task before it is skipped.
                            methodic = new AstmMethodicOrderRecord(record);
                            task.Methodics.Add(methodic);
                        }
                    }
                    else if (record is AstmQueryRecord)
                    {
                        var q = (AstmQueryRecord)record;
                        events.Add(() => QueryReceived?.Invoke(q));
                    }
                    else if (record is AstmPatientRecord)
                    {
                        var p = (AstmPatientRecord)record;
                        // Example body DT, P1, DM, P2, P3: P1 comes after a task but before any
                        // methodic, so it is dropped, while P2 and P3 join the methodic. With no
                        // DT in the message, each P raises OrderReceived.
                        if (methodic != null)
                        {
                            methodic.AstmPatientRecords.Add(p);
                        }
                        else if (task == null)
                        {
                            events.Add(() => OrderReceived?.Invoke(p));
                        }
                    }
                }
                // Raised once the whole message is read, so a work list arrives with all its methodics.
                events.ForEach(Raise);
                if (message.Terminator != null && message.Terminator.TerminationCode == "I")
                {
                    Log(AstmLogLevel.Info, "The LIS has no data for the last query");
                }
            }
        }
    }
}
