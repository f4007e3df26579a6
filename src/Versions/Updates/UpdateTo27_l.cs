/*
 * Returns SQL redefining ArchivedDeviceTasks.IdDevice as BIGINT(20); because no NOT NULL is given,
 * the column becomes nullable.
 */
using System.Collections.Generic;

namespace Rotor.Versions.Updates
{
    class UpdateTo27_l : Update2VersionBase.Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            string sqlQueryLinux = "ALTER TABLE `ROTOR_DB_DBO`.`ArchivedDeviceTasks` MODIFY COLUMN `IdDevice` BIGINT(20);";
            return new []
				{
					sqlQueryLinux,
				};
        }
    }
}
