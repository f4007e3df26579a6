/*
 * Returns SQL that sets IdTest on every SampleResultSets row to one Tests Id.
 */
using System.Collections.Generic;
using DataAccess;
using DataAccess.DataAccess;
using DataAccess.Entities;
using MySql.Data.MySqlClient;
using System.Text;

namespace Rotor.Versions.Updates
{
    class UpdateTo10_l : Update2VersionBase.Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            StringBuilder sb = new StringBuilder(@"");
            // LIMIT 1 without ORDER BY takes whichever Tests row the server returns first; with no
            // tests the subquery yields NULL.
            sb.AppendLine("UPDATE `ROTOR_DB_DBO`.`SampleResultSets` SET `IdTest` = (SELECT Id FROM Tests LIMIT 1);");
            return new[] { sb.ToString() };
        }
    }
}
