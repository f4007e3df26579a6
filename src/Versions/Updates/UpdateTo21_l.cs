/*
 * Sets IdDeviceModel on every DeviceTasks row to the Id of one DeviceModels row. There is no ORDER
 * BY, so which row is picked is not fixed, and an empty DeviceModels table gives NULL.
 */
using System.Collections.Generic;
using Update2VersionBase;

namespace Rotor.Versions.Updates
{
    class UpdateTo21_l : Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            string comonCommands = "UPDATE DeviceTasks SET IdDeviceModel = (SELECT Id FROM DeviceModels LIMIT 1);";
            return new string[] { comonCommands };
        }
    }
}
