/*
 * Calls the stored procedure sp_DropIndex with the schema, the DeviceTaskMethodicPositions table
 * and the DeviceTaskMethodicPosition_Reagent_FK index name as double-quoted string arguments.
 */
using System.Collections.Generic;
using Update2VersionBase;

namespace Rotor.Versions.Updates
{
    public class UpdateTo32_a : Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            return new[] { @"CALL sp_DropIndex  (""ROTOR_DB_dbo"",""DeviceTaskMethodicPositions"",""DeviceTaskMethodicPosition_Reagent_FK"");"  };
        }

    }
}
