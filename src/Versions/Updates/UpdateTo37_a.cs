/*
 * Supplies one database command: a call to sp_DropIndex naming the
 * FK_ResultFunctionParameterValue_Reagent index on ResultFunctionParameterValues in ROTOR_DB_dbo.
 */
using System.Collections.Generic;
using DataAccess;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    public class UpdateTo37_a : Update2VersionBase.Update
    {
             
      public override IEnumerable<string> GetDBCommands4Update()
        {
          return new string[]
          {              
               "CALL sp_DropIndex  (\"ROTOR_DB_dbo\",\"ResultFunctionParameterValues\",\"FK_ResultFunctionParameterValue_Reagent\");"              
          };
        }

    }
}
