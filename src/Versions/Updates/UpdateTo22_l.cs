/*
 * Adds an index and a foreign key from DeviceTasks.IdDeviceModel to DeviceModels.Id in one ALTER
 * statement. The statement fails if any non-null IdDeviceModel has no matching model, and
 * afterwards RESTRICT blocks removing or re-keying a model that a task still references.
 */
using System.Collections.Generic;
using Update2VersionBase;

namespace Rotor.Versions.Updates
{
    class UpdateTo22_l : Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            string comonCommands = "ALTER TABLE DeviceTasks ADD INDEX `DeviceTasks_DeviceModels_FK`(`IdDeviceModel`),ADD CONSTRAINT `DeviceTasks_DeviceModels_FK` FOREIGN KEY `DeviceTasks_DeviceModels_FK` (`IdDeviceModel`) REFERENCES `DeviceModels` (`Id`) ON DELETE RESTRICT ON UPDATE RESTRICT;";
            return new string[] { comonCommands };
        }
    }
}
