/*
 * Returns SQL that redefines six text columns of Samples and Patients as nullable utf8
 * VARCHAR(1024) columns with an empty-string default.
 */
using System.Collections.Generic;
using DataAccess;
using DataAccess.DataAccess;
using DataAccess.Entities;
using MySql.Data.MySqlClient;
using System.Text;

namespace Rotor.Versions.Updates
{
    class UpdateTo15_s : Update2VersionBase.Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            StringBuilder sb = new StringBuilder(@"");
            // One ALTER TABLE with comma-separated MODIFY clauses changes all three Samples
            // columns in a single statement; the semicolon after the third clause ends it.
            sb.AppendLine("ALTER TABLE `ROTOR_DB_DBO`.`Samples`");
            sb.AppendLine("MODIFY COLUMN `SenderInfo` VARCHAR (1024) CHARACTER SET utf8 COLLATE utf8_general_ci DEFAULT '',");
            sb.AppendLine("MODIFY COLUMN Prefix VARCHAR (1024) CHARACTER SET utf8 COLLATE utf8_general_ci DEFAULT '',");
            sb.AppendLine("MODIFY COLUMN Suffix VARCHAR (1024) CHARACTER SET utf8 COLLATE utf8_general_ci DEFAULT '';");
            // The Patients columns get the same definition, so both tables share one
            // 1024-character limit.
            sb.AppendLine("ALTER TABLE `ROTOR_DB_DBO`.`Patients`");
            sb.AppendLine("MODIFY COLUMN Info VARCHAR (1024) CHARACTER SET utf8 COLLATE utf8_general_ci DEFAULT '',");
            sb.AppendLine("MODIFY COLUMN AdditionalInfo VARCHAR (1024) CHARACTER SET utf8 COLLATE utf8_general_ci DEFAULT '',");
            sb.AppendLine("MODIFY COLUMN ExternalId VARCHAR (1024) CHARACTER SET utf8 COLLATE utf8_general_ci DEFAULT '';");
            
            return new[] { sb.ToString() };
        }
    }
}
