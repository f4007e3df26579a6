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
            StringBuilder sb = new StringBuilder("");
            // This recreates the ReagentRepeat keys that UpdateTo46_a dropped. Live tables
            // reference ReagentRepeats, and archived tables reference ArchivedReagentRepeats.
            sb.Append("ALTER TABLE DeviceTaskMethodicPositions ");
            sb.Append("ADD INDEX `DeviceTaskMethodicPositions_ReagentRepeat_FK`(`IdReagentRepeat`), ");
            sb.Append("ADD CONSTRAINT `DeviceTaskMethodicPositions_ReagentRepeat_FK` ");
            sb.Append("FOREIGN KEY `DeviceTaskMethodicPositions_ReagentRepeat_FK` (`IdReagentRepeat`) ");
            sb.Append("REFERENCES `ReagentRepeats` (`Id`) ON DELETE RESTRICT ON UPDATE RESTRICT; ");

            StringBuilder sbsb = new StringBuilder("");
            sbsb.Append("ALTER TABLE RunResults ");
            sbsb.Append("ADD INDEX `RunResults_ReagentRepeat_FK`(`IdReagentRepeat`), ");
            sbsb.Append("ADD CONSTRAINT `RunResults_ReagentRepeat_FK` ");
            sbsb.Append("FOREIGN KEY `RunResults_ReagentRepeat_FK` (`IdReagentRepeat`) ");
            sbsb.Append("REFERENCES `ReagentRepeats` (`Id`) ON DELETE RESTRICT ON UPDATE RESTRICT; ");

            StringBuilder sbQq = new StringBuilder("");
            sbQq.Append("ALTER TABLE ArchivedDeviceTaskMethodicPositions ");
            sbQq.Append("ADD INDEX `ArchivedDeviceTaskMethodicPositions_ReagentRepeat_FK`(`IdReagentRepeat`), ");
            sbQq.Append("ADD CONSTRAINT `ArchivedDeviceTaskMethodicPositions_ReagentRepeat_FK` ");
            sbQq.Append("FOREIGN KEY `ArchivedDeviceTaskMethodicPositions_ReagentRepeat_FK` (`IdReagentRepeat`) ");
            sbQq.Append("REFERENCES `ArchivedReagentRepeats` (`Id`) ON DELETE RESTRICT ON UPDATE RESTRICT; ");

            StringBuilder sbQqr = new StringBuilder("");
            sbQqr.Append("ALTER TABLE ArchivedRunResults ");
            sbQqr.Append("ADD INDEX `ArchivedRunResults_ReagentRepeat_FK`(`IdReagentRepeat`), ");
            sbQqr.Append("ADD CONSTRAINT `ArchivedRunResults_ReagentRepeat_FK` ");
            sbQqr.Append("FOREIGN KEY `ArchivedRunResults_ReagentRepeat_FK` (`IdReagentRepeat`) ");
            sbQqr.Append("REFERENCES `ArchivedReagentRepeats` (`Id`) ON DELETE RESTRICT ON UPDATE RESTRICT; ");

            // The four statements are independent and run in the listed order.
            return new string[]
                {                   
                    sb.ToString(),
                   sbsb.ToString(),
                   sbQq.ToString(),
                   sbQqr.ToString()
                };

        }
    }
}
