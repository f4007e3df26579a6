/*
 * Returns SQL that installs sp_DropIndex, a procedure that drops a named index of a given table
 * only when information_schema.statistics lists it.
 */
using System.Collections.Generic;
using DataAccess.Entities;
using DataAccess.DataAccess;
using System.Windows;
using MySql.Data;
using System.Text;
using MySql.Data.MySqlClient;
using Rotor.Properties;
using MessageBox = System.Windows.Forms.MessageBox;

namespace Rotor.Versions.Updates
{
    public class UpdateTo0 : Update2VersionBase.Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            StringBuilder sb = new StringBuilder("");

            sb.AppendLine("CREATE DEFINER = 'root'@'localhost'");
            sb.AppendLine("PROCEDURE ROTOR_DB_DBO.sp_DropIndex(IN tblSchema VARCHAR(64), IN tblName VARCHAR(64), IN ndxName VARCHAR(64))");
            sb.AppendLine("BEGIN");

            sb.AppendLine("  DECLARE IndexColumnCount INT;");
            // Matching is case-insensitive and limited to the given schema.
            sb.AppendLine("  SELECT COUNT(*) INTO IndexColumnCount FROM information_schema.statistics WHERE lower(table_schema) = lower(tblSchema) AND lower(table_name) = lower(tblName) AND lower(index_name) = lower(ndxName);");
            sb.AppendLine("  IF IndexColumnCount > 0 THEN ");
            // MySQL cannot bind table or index names as parameters, so the ALTER TABLE text is
            // concatenated and run as a prepared statement; the same name is used for both the
            // index and the foreign key.
            sb.AppendLine("    SET @SQLStatement = CONCAT('ALTER TABLE `', tblSchema, '`.`', tblName, '` DROP INDEX `', ndxName, '`, DROP FOREIGN KEY `', ndxName, '`;');");
            sb.AppendLine("    PREPARE s FROM @SQLStatement; ");
            sb.AppendLine("    EXECUTE s; ");
            sb.AppendLine("    DEALLOCATE PREPARE s; ");
            sb.AppendLine("  END IF;");
            sb.AppendLine("END");

            // The DROP comes first, so that when the two run in this order CREATE PROCEDURE does
            // not fail on an existing procedure.
            return new[]
			{
				"DROP PROCEDURE IF EXISTS ROTOR_DB_DBO.sp_DropIndex;",
                                sb.ToString()
			};
		}
    }
}
