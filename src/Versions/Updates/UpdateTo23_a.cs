/*
 * Drops one index through a stored procedure call and lists the Channel, MatrixClauseColumn,
 * MatrixResultColumn and EnumerableValue entity types for GetDBTypes4Update.
 */
using System;
using System.Collections.Generic;
using Update2VersionBase;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    class UpdateTo23_a : Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            // Doubled quotes in the verbatim string become plain double quotes, so the procedure
            // receives three quoted string arguments.
            return new string[] { @"CALL sp_DropIndex  (""ROTOR_DB_dbo"",""EnumerableValues"",""FK_EnumerableValue_Test"");" };
        }
        
         public override IEnumerable<Type> GetDBTypes4Update()
         {
             return new Type[] { typeof(Channel),
                                 typeof(MatrixClauseColumn),
                                  typeof(MatrixResultColumn),
                                  typeof(EnumerableValue)
                };
         }
    }
}
