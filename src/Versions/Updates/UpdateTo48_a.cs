/*
 * Supplies two commands: an sp_DropIndex call for FK_ArchivedResultFunctionParameterValue_Reagent,
 * and an ALTER that redefines ArchivedReagentRepeats.Id.
 */
using System.Collections.Generic;
using DataAccess;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    public class UpdateTo48_a : Update2VersionBase.Update
    {
         public override IEnumerable<string> GetDBCommands4Update()
        {
            
            // The second command's MODIFY COLUMN replaces the whole definition of Id with plain
            // BIGINT(20) NOT NULL. This drops the AUTO_INCREMENT from UpdateTo41_a, so inserts
            // must supply Id.
            return new string[]
            {
                 "CALL sp_DropIndex  (\"ROTOR_DB_dbo\",\"ArchivedResultFunctionParameterValues\",\"FK_ArchivedResultFunctionParameterValue_Reagent\");"
                 ,"ALTER TABLE `ROTOR_DB_dbo`.`ArchivedReagentRepeats` MODIFY COLUMN `Id` BIGINT(20) NOT NULL"
            };

         }
    }
}
