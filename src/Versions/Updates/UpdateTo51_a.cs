/*
 * Creates the CalibrationTaskMethodics table in one statement, built from fragments appended
 * without line breaks. Each row ties a device, a reagent series and a task methodic together, with
 * an IsForced flag.
 */
using System.Collections.Generic;
using System.Text;
using DataAccess;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    public class UpdateTo51_a : Update2VersionBase.Update
    {
      
        public override IEnumerable<string> GetDBCommands4Update()
        {
            StringBuilder sb = new StringBuilder("");

            sb.Append("CREATE TABLE `ROTOR_DB_dbo`.`CalibrationTaskMethodics` (");
            sb.Append("`Id` BIGINT(20) NOT NULL AUTO_INCREMENT, ");
            sb.Append("`IdDevice` BIGINT(20) NOT NULL, ");
            sb.Append("`IdSerie` BIGINT(20) NOT NULL,");
            sb.Append(" `IdTaskMethodic` BIGINT(20) NOT NULL,");
            // IsForced is a SMALLINT that defaults to 0, so inserts that omit it store 0.
            sb.Append(" `IsForced` SMALLINT(6) NOT NULL DEFAULT 0,");
            sb.Append(" PRIMARY KEY (`Id`),");
            // Each foreign key column gets a BTREE index named like its constraint, and the
            // constraints below can use these indexes.
            sb.Append(" INDEX `FK_CalibrationTaskMethodics_DeviceTaskMethodics` ");
            sb.Append("USING BTREE(`IdTaskMethodic`),");
            sb.Append(" INDEX `FK_CalibrationTaskMethodics_Series` USING BTREE(`IdSerie`), ");
            sb.Append("INDEX `FK_CalibrationTaskMethodics_Devices` USING BTREE(`IdDevice`),");
            // All three references use RESTRICT, so a device, series or task methodic cannot be
            // deleted or re-keyed while a calibration row points at it.
            sb.Append(" CONSTRAINT `FK_CalibrationTaskMethodics_Devices` ");
            sb.Append("FOREIGN KEY `FK_CalibrationTaskMethodics_Devices` (`IdDevice`) ");
            sb.Append("REFERENCES `Devices` (`Id`) ON DELETE RESTRICT ON UPDATE RESTRICT, ");
            sb.Append("CONSTRAINT `FK_CalibrationTaskMethodics_Series` ");
            sb.Append("FOREIGN KEY `FK_CalibrationTaskMethodics_Series` (`IdSerie`) ");
            sb.Append("REFERENCES `ReagentSeries` (`Id`) ");
            sb.Append("ON DELETE RESTRICT ON UPDATE RESTRICT, ");
            sb.Append("CONSTRAINT `FK_CalibrationTaskMethodics_DeviceTaskMethodics` ");
            sb.Append("FOREIGN KEY `FK_CalibrationTaskMethodics_DeviceTaskMethodics` (`IdTaskMethodic`) ");
            sb.Append("REFERENCES `DeviceTaskMethodics` (`Id`) ");
            sb.Append("ON DELETE RESTRICT ON UPDATE RESTRICT) ENGINE = InnoDB;");

            return new string[]
              {
                sb.ToString()
              };
            
        }
    }
}
