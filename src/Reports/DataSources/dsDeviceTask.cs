/*
 * Builds a data set holding a single table, DeviceTask, whose ten columns are all strings; callers
 * fill it row by row through AddDeviceTaskRow and read it back through the DeviceTask property.
 */
using System.Data;

namespace Rotor.Reports.DataSources
{
    /// <summary>
    /// Data of the device task report (DeviceTask.rdlc): one row per position of each methodic of the task.
    /// </summary>
    public class dsDeviceTask : DataSet
    {
        public dsDeviceTask()
        {
            DataSetName = "dsDeviceTask";
            Tables.Add(new DeviceTaskDataTable());
        }

        public DeviceTaskDataTable DeviceTask
        {
            // Looks the table up by the name given to its base constructor, so the two strings
            // must stay equal.
            get { return (DeviceTaskDataTable)Tables["DeviceTask"]; }
        }

        public class DeviceTaskDataTable : DataTable
        {
            public DeviceTaskDataTable() : base("DeviceTask")
            {
                foreach (var name in new[] { "TaskId", "DeviceName", "Comment", "TaskMethodicId", "MethodicName", "Serie",
                                             "PositionNum", "SampleName", "CreatedOn", "ModifiedOn" })
                {
                    // Every column is text, so ids and dates arrive already formatted by the
                    // caller.
                    Columns.Add(name, typeof(string));
                }
            }

            public DataRow AddDeviceTaskRow(string taskId, string deviceName, string comment, string taskMethodicId,
                string methodicName, string serie, string positionNum, string sampleName, string createdOn, string modifiedOn)
            {
                return Rows.Add(taskId, deviceName, comment, taskMethodicId, methodicName, serie, positionNum, sampleName,
                    createdOn, modifiedOn);
            }
        }
    }
}
