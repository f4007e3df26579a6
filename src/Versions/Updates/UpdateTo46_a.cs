/*
 * Supplies two sp_DropIndex calls as separate commands: RunResult_ReagentRepeat_FK on RunResults,
 * and DeviceTaskMethodicPositions_ReagentRepeat_FK on DeviceTaskMethodicPositions. UpdateTo47_a
 * adds that second name back as an index and a foreign key.
 */
using System.Collections.Generic;
using DataAccess;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    public class UpdateTo46_a : Update2VersionBase.Update
    {
       public override IEnumerable<string> GetDBCommands4Update()
        {           
            return new string[]
            { 
                 "CALL sp_DropIndex  (\"ROTOR_DB_dbo\",\"RunResults\",\"RunResult_ReagentRepeat_FK\");"
                 ,"CALL sp_DropIndex  (\"ROTOR_DB_dbo\",\"DeviceTaskMethodicPositions\",\"DeviceTaskMethodicPositions_ReagentRepeat_FK\");"
            };
        }
    }
}
