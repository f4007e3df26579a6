using System.Collections.Generic;
using System.Text;
using DataAccess;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    public class UpdateTo49_a : Update2VersionBase.Update
    {
        
        
        public override IEnumerable<string> GetDBCommands4Update()
        {
            StringBuilder sb = new StringBuilder("");
            // This adds the index and foreign key in one ALTER, so the constraint reuses the named
            // index. The referenced column is in the archived repeats table.
            sb.Append("ALTER TABLE ArchivedResultFunctionParameterValues ");
            sb.Append("ADD INDEX `ArchivedResultFunctionParameterValues_ReagentRepeat_FK`(`IdReagentRepeat`), ");
            sb.Append("ADD CONSTRAINT `ArchivedResultFunctionParameterValues_ReagentRepeat_FK` ");
            sb.Append("FOREIGN KEY `ArchivedResultFunctionParameterValues_ReagentRepeat_FK` (`IdReagentRepeat`) ");
            sb.Append("REFERENCES `ArchivedReagentRepeats` (`Id`) ON DELETE RESTRICT ON UPDATE RESTRICT; ");

            StringBuilder sbsb = new StringBuilder("");
            // Archived positions point at the live ReactionMixes table, not an archived one.
            sbsb.Append("ALTER TABLE ArchivedDeviceTaskMethodicPositions ");
            sbsb.Append("ADD INDEX `ArchivedDeviceTaskMethodicPositions_ReactionMix_FK`(`IdReactionMix`), ");
            sbsb.Append("ADD CONSTRAINT `ArchivedDeviceTaskMethodicPositions_ReactionMix_FK` ");
            sbsb.Append("FOREIGN KEY `ArchivedDeviceTaskMethodicPositions_ReactionMix_FK` (`IdReactionMix`) ");
            sbsb.Append("REFERENCES `ReactionMixes` (`Id`) ON DELETE RESTRICT ON UPDATE RESTRICT; ");
            
            // The two statements are returned separately and run in this order.
            return new string[]
                {                   
                    sb.ToString(),
                   sbsb.ToString()
                };

        }
    }
}
