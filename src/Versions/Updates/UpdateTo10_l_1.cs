/*
 * Returns SQL adding a foreign key from SampleResultSets.IdTest to Tests.Id.
 */
using System.Collections.Generic;
using DataAccess;
using DataAccess.DataAccess;
using DataAccess.Entities;
using MySql.Data.MySqlClient;
using System.Text;

namespace Rotor.Versions.Updates
{
    class UpdateTo10_l_1 : Update2VersionBase.Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            StringBuilder sb = new StringBuilder(@"");
            // RESTRICT blocks deleting a referenced test or changing its Id; adding the key fails
            // if any existing non-null IdTest has no matching test.
            sb.AppendLine("ALTER TABLE `ROTOR_DB_DBO`.`SampleResultSets` ADD CONSTRAINT `SampleResultSet_Test_FK` FOREIGN KEY `SampleResultSet_Test_FK` (`IdTest`) REFERENCES `Tests` (`Id`) ON DELETE RESTRICT ON UPDATE RESTRICT;");
            return new[] { sb.ToString() };
        }
    }
}
