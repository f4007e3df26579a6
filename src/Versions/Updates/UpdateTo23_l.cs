/*
 * Redefines DeviceTasks.IdDevice as BIGINT(20). MODIFY replaces the whole column definition, so
 * attributes not restated here, such as NOT NULL or a default, are not kept.
 */
using System.Collections.Generic;
using Update2VersionBase;

namespace Rotor.Versions.Updates
{
    class UpdateTo23_l : Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            string comonCommands = "ALTER TABLE `ROTOR_DB_DBO`.`DeviceTasks` MODIFY COLUMN `IdDevice` BIGINT(20);";
            return new string[] { comonCommands };
        }
    }
}
