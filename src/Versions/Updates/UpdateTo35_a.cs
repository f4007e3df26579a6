/*
 * Supplies this update step's single database command: a call to sp_DropIndex with schema
 * ROTOR_DB_dbo, table RunResults and index RunResult_Reagent_FK.
 */
using System.Collections.Generic;
using DataAccess;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    public class UpdateTo35_a : Update2VersionBase.Update
    {

         public override IEnumerable<string> GetDBCommands4Update()
        {
          return new string[]
          {              
               "CALL sp_DropIndex  (\"ROTOR_DB_dbo\",\"RunResults\",\"RunResult_Reagent_FK\");"              
          };
        }
    }
}
