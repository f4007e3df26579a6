/*
 * Supplies one ALTER TABLE that redefines Id and IdReagent of ReagentRepeats as BIGINT(20) NOT
 * NULL, with Id also set to AUTO_INCREMENT.
 */
using System.Collections.Generic;
using System.Text;
using DataAccess;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    public class UpdateTo40_a : Update2VersionBase.Update
    {
     
        public override IEnumerable<string> GetDBCommands4Update()
        {
            StringBuilder sb = new StringBuilder("");
            
            // MODIFY COLUMN restates a column's whole definition, so any attribute left out of
            // these clauses is removed from the column.
            sb.Append("ALTER TABLE `ROTOR_DB_dbo`.`ReagentRepeats` ");
            sb.Append("MODIFY COLUMN `Id` BIGINT(20) NOT NULL AUTO_INCREMENT, ");
            sb.Append("MODIFY COLUMN `IdReagent` BIGINT(20) NOT NULL;");
                      
            return new string[]
            {
                sb.ToString()
            };
        }
    }
}
