/*
 * Supplies one command calling sp_DropIndex for the ArchivedDeviceTaskMethodicPosition_Reagent_FK
 * index of the ArchivedDeviceTaskMethodicPositions table in ROTOR_DB_dbo.
 */
using System.Collections.Generic;
using DataAccess;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    public class UpdateTo42_a : Update2VersionBase.Update
    { 
        public override IEnumerable<string> GetDBCommands4Update()
        {
            return new string[]
                    {
                        "CALL sp_DropIndex  (\"ROTOR_DB_dbo\",\"ArchivedDeviceTaskMethodicPositions\",\"ArchivedDeviceTaskMethodicPosition_Reagent_FK\");"                    
                    };
        }
    }
}
