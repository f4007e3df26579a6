/*
 * Returns one SQL string holding two ALTER statements that redefine Samples.SenderInfo and
 * SenderOrganization as utf8 VARCHAR columns defaulting to an empty string.
 */
using System.Collections.Generic;
using System.Text;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    class UpdateTo13_l : Update2VersionBase.Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            StringBuilder sb = new StringBuilder("");
            // SenderInfo is left nullable here, while SenderOrganization on the next line is
            // declared NOT NULL.
            sb.AppendLine("ALTER TABLE `ROTOR_DB_DBO`.`Samples` MODIFY COLUMN `SenderInfo` VARCHAR(1024) CHARACTER SET utf8 COLLATE utf8_general_ci DEFAULT '';");
            sb.AppendLine("ALTER TABLE `ROTOR_DB_DBO`.`Samples` MODIFY COLUMN `SenderOrganization` VARCHAR(1025) CHARACTER SET utf8 COLLATE utf8_general_ci NOT NULL DEFAULT '';");
            return new[] { sb.ToString() };
        }
    }
}
