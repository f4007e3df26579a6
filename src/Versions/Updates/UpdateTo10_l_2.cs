/*
 * Returns SQL adding a foreign key from SampleResultSets.IdEnum to EnumerableValues.Id.
 */
using System.Collections.Generic;
using DataAccess;
using DataAccess.DataAccess;
using DataAccess.Entities;
using MySql.Data.MySqlClient;
using System.Text;

namespace Rotor.Versions.Updates
{
    class UpdateTo10_l_2 : Update2VersionBase.Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            StringBuilder sb = new StringBuilder(@"");
            // RESTRICT blocks deleting a referenced value or changing its Id; adding the key fails
            // if any existing non-null IdEnum has no matching value.
            sb.AppendLine("ALTER TABLE `ROTOR_DB_DBO`.`SampleResultSets` ADD CONSTRAINT `SampleResultSet_Enum_FK` FOREIGN KEY `SampleResultSet_Enum_FK` (`IdEnum`) REFERENCES `EnumerableValues` (`Id`) ON DELETE RESTRICT ON UPDATE RESTRICT;");
            return new[] { sb.ToString() };
        }
    }
}
