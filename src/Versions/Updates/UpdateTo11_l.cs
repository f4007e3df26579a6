/*
 * Returns SQL renaming the MatrixBiomaterial table to MatrixBiomaterials in the same schema; the
 * statement fails if the source is missing or the target name already exists.
 */
using System.Collections.Generic;
using DataAccess;
using DataAccess.DataAccess;
using DataAccess.Entities;
using MySql.Data.MySqlClient;
using System.Text;
using MySql.Data;

namespace Rotor.Versions.Updates
{
    class UpdateTo11_l : Update2VersionBase.Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            StringBuilder sb = new StringBuilder(@"");
            sb.AppendLine("ALTER TABLE `ROTOR_DB_DBO`.`MatrixBiomaterial` RENAME TO `ROTOR_DB_DBO`.`MatrixBiomaterials`;");
            return new[] { sb.ToString() };
        }
    }
}
