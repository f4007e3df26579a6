/*
 * Returns SQL that adds an index and a RESTRICT foreign key from ArchivedDeviceTasks.IdDeviceModel
 * to DeviceModels.Id in one ALTER TABLE. Adding the key fails if any non-null IdDeviceModel has no
 * matching model.
 */
using System.Collections.Generic;
using DataAccess.Entities;
using DataAccess.DataAccess;
using System.Windows;
using MySql.Data;
using MySql.Data.MySqlClient;
using Rotor.Properties;

namespace Rotor.Versions.Updates
{
	class UpdateTo26_l : Update2VersionBase.Update
	{
		public override IEnumerable<string> GetDBCommands4Update()
		{
			string sqlQueryLinux = "ALTER TABLE ArchivedDeviceTasks ADD INDEX `ArchivedDeviceTasks_DeviceModels_FK`(`IdDeviceModel`),ADD CONSTRAINT `ArchivedDeviceTasks_DeviceModels_FK` " + "FOREIGN KEY `ArchivedDeviceTasks_DeviceModels_FK` (`IdDeviceModel`) " + "REFERENCES `DeviceModels` (`Id`) ON DELETE RESTRICT ON UPDATE RESTRICT;" +
            "";

			return new []
				{
					sqlQueryLinux,
				};
		}
	}
}
