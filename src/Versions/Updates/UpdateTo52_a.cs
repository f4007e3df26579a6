/*
 * Supplies one command calling sp_DropIndex for the ReagentSerie_DeviceTaskMethodic_FK index of
 * the ReagentSeries table in ROTOR_DB_dbo.
 */
using System.Collections.Generic;
using DataAccess;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    public class UpdateTo52_a : Update2VersionBase.Update
    {
     
        public override IEnumerable<string> GetDBCommands4Update()
        {
            
            return new string[]
            {
                
                "CALL sp_DropIndex  (\"ROTOR_DB_dbo\",\"ReagentSeries\",\"ReagentSerie_DeviceTaskMethodic_FK\");"
                
            };
            
        }
    }
}
