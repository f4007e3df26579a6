/*
 * Returns SQL that sets IdDeviceModel on every archived device task to one DeviceModels Id; LIMIT
 * 1 without ORDER BY takes whichever row the server returns first.
 */
using System.Collections.Generic;
using DataAccess.Entities;
using DataAccess.DataAccess;
using System.Windows;
using MySql.Data;
using MySql.Data.MySqlClient;
using Rotor.Properties;
using Rotor.Reports;

namespace Rotor.Versions.Updates
{
	class UpdateTo25_l : Update2VersionBase.Update
	{
		public override IEnumerable<string> GetDBCommands4Update()
		{
			string sqlQueryLinux = "UPDATE ArchivedDeviceTasks SET IdDeviceModel = (SELECT Id FROM DeviceModels LIMIT 1);";

			return new []
				{
					sqlQueryLinux,
				};
		}
	}
}
