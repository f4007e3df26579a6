/*
 * Adds a foreign key on IdReagentRepeat to four tables, with one ALTER TABLE per returned command.
 * Live positions and run results point at ReagentRepeats, while their archived counterparts point
 * at ArchivedReagentRepeats, which UpdateTo41_a creates. Each statement adds an index and a
 * constraint under one shared name. RESTRICT blocks deleting or re-keying a repeat that any row
 * still references.
 */
using System.Collections.Generic;
using System.Text;
using DataAccess;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    public class UpdateTo47_a : Update2VersionBase.Update
    {
     
        public override IEnumerable<string> GetDBCommands4Update()
        {
            // With foreign key checks on, adding the constraint validates existing rows. The
            // statement fails if any position holds a non-NULL IdReagentRepeat with no matching
            // ReagentRepeats row.
            StringBuilder positionsForeignKey = new StringBuilder("");
            positionsForeignKey.Append("ALTER TABLE DeviceTaskMethodicPositions ");
            positionsForeignKey.Append("ADD INDEX `DeviceTaskMethodicPositions_ReagentRepeat_FK`(`IdReagentRepeat`), ");
            positionsForeignKey.Append("ADD CONSTRAINT `DeviceTaskMethodicPositions_ReagentRepeat_FK` ");
            positionsForeignKey.Append("FOREIGN KEY `DeviceTaskMethodicPositions_ReagentRepeat_FK` (`IdReagentRepeat`) ");
            positionsForeignKey.Append("REFERENCES `ReagentRepeats` (`Id`) ON DELETE RESTRICT ON UPDATE RESTRICT; ");

            StringBuilder runResultsForeignKey = new StringBuilder("");
            runResultsForeignKey.Append("ALTER TABLE RunResults ");
            // The index name here is RunResults_ReagentRepeat_FK, which differs from the
            // RunResult_ReagentRepeat_FK that UpdateTo46_a drops.
            runResultsForeignKey.Append("ADD INDEX `RunResults_ReagentRepeat_FK`(`IdReagentRepeat`), ");
            runResultsForeignKey.Append("ADD CONSTRAINT `RunResults_ReagentRepeat_FK` ");
            runResultsForeignKey.Append("FOREIGN KEY `RunResults_ReagentRepeat_FK` (`IdReagentRepeat`) ");
            runResultsForeignKey.Append("REFERENCES `ReagentRepeats` (`Id`) ON DELETE RESTRICT ON UPDATE RESTRICT; ");

            // Archived positions reference ArchivedReagentRepeats, not ReagentRepeats, so their
            // repeat ids are checked against the archived repeats only.
            StringBuilder archivedPositionsForeignKey = new StringBuilder("");
            archivedPositionsForeignKey.Append("ALTER TABLE ArchivedDeviceTaskMethodicPositions ");
            archivedPositionsForeignKey.Append("ADD INDEX `ArchivedDeviceTaskMethodicPositions_ReagentRepeat_FK`(`IdReagentRepeat`), ");
            archivedPositionsForeignKey.Append("ADD CONSTRAINT `ArchivedDeviceTaskMethodicPositions_ReagentRepeat_FK` ");
            archivedPositionsForeignKey.Append("FOREIGN KEY `ArchivedDeviceTaskMethodicPositions_ReagentRepeat_FK` (`IdReagentRepeat`) ");
            archivedPositionsForeignKey.Append("REFERENCES `ArchivedReagentRepeats` (`Id`) ON DELETE RESTRICT ON UPDATE RESTRICT; ");

            StringBuilder archivedRunResultsForeignKey = new StringBuilder("");
            archivedRunResultsForeignKey.Append("ALTER TABLE ArchivedRunResults ");
            archivedRunResultsForeignKey.Append("ADD INDEX `ArchivedRunResults_ReagentRepeat_FK`(`IdReagentRepeat`), ");
            archivedRunResultsForeignKey.Append("ADD CONSTRAINT `ArchivedRunResults_ReagentRepeat_FK` ");
            archivedRunResultsForeignKey.Append("FOREIGN KEY `ArchivedRunResults_ReagentRepeat_FK` (`IdReagentRepeat`) ");
            archivedRunResultsForeignKey.Append("REFERENCES `ArchivedReagentRepeats` (`Id`) ON DELETE RESTRICT ON UPDATE RESTRICT; ");

            // Each statement is a separate element and ends with its own semicolon inside the
            // string.
            return new string[]
                {                   
                    positionsForeignKey.ToString(),
                   runResultsForeignKey.ToString(),
                   archivedPositionsForeignKey.ToString(),
                   archivedRunResultsForeignKey.ToString()
                };

        }
    }
}
