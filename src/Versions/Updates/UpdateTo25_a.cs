/*
 * Returns SQL that makes AnalisysTemplates.Name a required utf8 VARCHAR(255) and switches the
 * table's row format to FIXED, both in one ALTER TABLE statement.
 */
using System.Collections.Generic;
using DataAccess.Entities;
using DataAccess.DataAccess;
using System.Windows;
using MySql.Data;
using System.Text;
using MySql.Data.MySqlClient;
using Rotor.Properties;
using Rotor.Reports;

namespace Rotor.Versions.Updates
{
    public class UpdateTo25_a : Update2VersionBase.Update
	{
		public override IEnumerable<string> GetDBCommands4Update()
		{
            StringBuilder sb = new StringBuilder("");
            sb.AppendLine("ALTER TABLE `ROTOR_DB_dbo`.`AnalisysTemplates` MODIFY COLUMN `Name` VARCHAR(255) ");
            // The two AppendLine calls form one statement; with NOT NULL, the server rejects or
            // converts existing NULL names depending on its SQL mode.
            sb.AppendLine("CHARACTER SET utf8 COLLATE utf8_general_ci NOT NULL, ROW_FORMAT = FIXED;");

            return new[]
				{
                                sb.ToString()
			};
		}
    }
}
