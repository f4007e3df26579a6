/*
 * Creates the ArchivedReagentRepeats table in one statement, with the same Id and IdReagent
 * columns that UpdateTo40_a gives ReagentRepeats.
 */
using System.Collections.Generic;
using System.Text;
using DataAccess;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    public class UpdateTo41_a : Update2VersionBase.Update
    {      
     
        public override IEnumerable<string> GetDBCommands4Update()
        {
            StringBuilder sb = new StringBuilder("");
            
            // There is no IF NOT EXISTS, so the statement fails if the table is already present.
            sb.AppendLine("CREATE TABLE `ROTOR_DB_dbo`.`ArchivedReagentRepeats` ( ");
            sb.AppendLine("`Id` BIGINT(20) NOT NULL AUTO_INCREMENT, ");
            sb.AppendLine("`IdReagent` BIGINT(20) NOT NULL, ");
            sb.AppendLine("PRIMARY KEY (`Id`), ");
            // RESTRICT on delete and update refuses to delete a Reagents row, or change its Id,
            // while an archived repeat still points at it.
            sb.AppendLine("CONSTRAINT `FK_ArchivedReagentRepeats_Reagents` ");
            sb.AppendLine("FOREIGN KEY `FK_ArchivedReagentRepeats_Reagents` (`IdReagent`) ");
            sb.AppendLine("REFERENCES `Reagents` (`Id`) ON DELETE RESTRICT ");
            sb.AppendLine("ON UPDATE RESTRICT ) ENGINE = InnoDB;");
           
            return new string[]
            {
                sb.ToString()
            };
        }
    }
}
