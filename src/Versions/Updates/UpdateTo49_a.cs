/*
 * Adds two foreign keys, with one ALTER TABLE per returned command. Each adds an index and a
 * constraint sharing one name, with RESTRICT on delete and update.
 */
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
            // Ties archived parameter values to ArchivedReagentRepeats, so a repeat still
            // referenced by one of them cannot be deleted or re-keyed.
            StringBuilder parameterValuesForeignKey = new StringBuilder("");
            parameterValuesForeignKey.Append("ALTER TABLE ArchivedResultFunctionParameterValues ");
            parameterValuesForeignKey.Append("ADD INDEX `ArchivedResultFunctionParameterValues_ReagentRepeat_FK`(`IdReagentRepeat`), ");
            parameterValuesForeignKey.Append("ADD CONSTRAINT `ArchivedResultFunctionParameterValues_ReagentRepeat_FK` ");
            parameterValuesForeignKey.Append("FOREIGN KEY `ArchivedResultFunctionParameterValues_ReagentRepeat_FK` (`IdReagentRepeat`) ");
            parameterValuesForeignKey.Append("REFERENCES `ArchivedReagentRepeats` (`Id`) ON DELETE RESTRICT ON UPDATE RESTRICT; ");

            // Points archived positions' IdReactionMix at the live ReactionMixes table, so a mix
            // used by any archived position cannot be deleted.
            StringBuilder archivedPositionsForeignKey = new StringBuilder("");
            archivedPositionsForeignKey.Append("ALTER TABLE ArchivedDeviceTaskMethodicPositions ");
            archivedPositionsForeignKey.Append("ADD INDEX `ArchivedDeviceTaskMethodicPositions_ReactionMix_FK`(`IdReactionMix`), ");
            archivedPositionsForeignKey.Append("ADD CONSTRAINT `ArchivedDeviceTaskMethodicPositions_ReactionMix_FK` ");
            archivedPositionsForeignKey.Append("FOREIGN KEY `ArchivedDeviceTaskMethodicPositions_ReactionMix_FK` (`IdReactionMix`) ");
            archivedPositionsForeignKey.Append("REFERENCES `ReactionMixes` (`Id`) ON DELETE RESTRICT ON UPDATE RESTRICT; ");
            
            // Adding either constraint validates existing rows, so one value with no matching
            // parent row makes that statement fail.
            return new string[]
                {                   
                    parameterValuesForeignKey.ToString(),
                   archivedPositionsForeignKey.ToString()
                };

        }
    }
}
