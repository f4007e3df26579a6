/*
 * Returns one SQL string that creates or replaces six statistics views over device task methodics.
 * statisticsview counts positions per methodic, series, creator and point name. sampleordersveiw
 * and mixcounts feed repeatsstatistics, and fullstatisticsview left-joins that onto the counts.
 * statisticsbypositions lists the positions of active task methodics with device and result
 * details. Each view is created after the views it reads, because MySQL needs them to exist when a
 * view is defined.
 */
using System.Collections.Generic;
using DataAccess;
using DataAccess.DataAccess;
using DataAccess.Entities;
using MySql.Data.MySqlClient;
using System.Text;

namespace Rotor.Versions.Updates
{
    class UpdateTo20_s : Update2VersionBase.Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            StringBuilder sb = new StringBuilder("");
            sb.AppendLine("CREATE OR REPLACE DEFINER = 'root'@'localhost' VIEW ROTOR_DB_dbo.statisticsview AS SELECT");
            // Every sample position is named 'sample', and a reagent position keeps its reagent
            // name, so total counts samples or one reagent per group; for example, 5 sample
            // positions and 2 of reagent A in one series give rows 'sample' 5 and A 2.
            sb.AppendLine("  `dm`.`IdMethodic` AS `IdMethodic`, `m`.`ShortName` AS `MethodicShortName`, `m`.`Name` AS `MethodicName`, `rs`.`Serie` AS `Serie`, `rs`.`Id` AS `IdSerie`, `dm`.`CreatedBy` AS `CreatedBy`, (CASE WHEN ISNULL(`s`.`Id`) THEN `r`.`Name` ELSE 'sample' END) AS `sname`, COUNT(0) AS `total`");
            sb.AppendLine("FROM");
            sb.AppendLine("  (((((`devicetaskmethodicpositions` `dmpos`");
            sb.AppendLine("  JOIN `devicetaskmethodics` `dm` ON ((`dmpos`.`IdTaskMethodic` = `dm`.`Id`)))");
            // The reagent and sample joins are LEFT JOINs because a position may lack either one;
            // the series and methodic joins are inner, so a task methodic missing either loses its
            // positions.
            sb.AppendLine("  LEFT JOIN `reagents` `r` ON ((`r`.`Id` = `dmpos`.`IdReagent`)))");
            sb.AppendLine("  LEFT JOIN `samples` `s` ON ((`s`.`Id` = `dmpos`.`IdSample`)))");
            sb.AppendLine("  JOIN `reagentseries` `rs` ON ((`rs`.`Id` = `dm`.`IdSerie`)))");
            sb.AppendLine("  JOIN `methodics` `m` ON ((`m`.`Id` = `dm`.`IdMethodic`)))");
            sb.AppendLine("GROUP BY");
            sb.AppendLine("  `dm`.`IdMethodic`, `m`.`ShortName`, `m`.`Name`, `rs`.`Serie`, `rs`.`Id`, `dm`.`CreatedBy`, (CASE WHEN ISNULL(`s`.`Id`) THEN `r`.`Name` ELSE 'sample' END);");

            sb.AppendLine("CREATE OR REPLACE DEFINER = 'root'@'localhost' VIEW ROTOR_DB_dbo.sampleordersveiw AS SELECT");
            // RepeatCount counts the results of one sample, reagent series, methodic and creator
            // that carry a task methodic.
            sb.AppendLine("  `so`.`IdSample` AS `idsample`, `r`.`Id` AS `idSerie`, `so`.`IdMethodic` AS `IdMethodic`, `sr`.`CreatedBy` AS `CreatedBy`, COUNT(`sr`.`IdTaskMethodic`) AS `RepeatCount`");
            sb.AppendLine("FROM");
            sb.AppendLine("  (((`sampleorders` `so`");
            sb.AppendLine("  JOIN `sampleresults` `sr` ON ((`so`.`Id` = `sr`.`IdOrder`)))");
            sb.AppendLine("  JOIN `devicetaskmethodics` `tm` ON ((`tm`.`Id` = `sr`.`IdTaskMethodic`)))");
            sb.AppendLine("  JOIN `reagentseries` `r` ON ((`r`.`Id` = `tm`.`IdSerie`)))");
            sb.AppendLine("GROUP BY");
            sb.AppendLine("  `so`.`IdSample`, `r`.`Id`, `so`.`IdMethodic`, `sr`.`CreatedBy`");
            sb.AppendLine("HAVING");
            // HAVING keeps only groups with more than one result, so a sample run once is left
            // out, and a sample run three times has RepeatCount 3.
            sb.AppendLine("  (COUNT(`sr`.`IdTaskMethodic`) > 1);");

        sb.AppendLine("CREATE OR REPLACE DEFINER = 'root'@'localhost' VIEW ROTOR_DB_dbo.statisticsbypositions AS SELECT");
        // PointName is the reagent name for reagent positions and otherwise the sample Id as utf8
        // text; IsReagent is 1 when a reagent matched, since ISNULL gives 0 for a present Id.
        sb.AppendLine("  `d`.`Id` AS `DeviceId`, `d`.`Name` AS `DeviceName`, `dm`.`Id` AS `ModelId`, `dm`.`Name` AS `ModelName`, `dtm`.`IdMethodic` AS `MethodicId`, `m`.`Name` AS `MethodicName`, `mg`.`Name` AS `MethodicGroupName`, `m`.`ShortName` AS `MethodicshortName`, `s`.`Id` AS `SerieId`, `s`.`Serie` AS `serie`, `dtm`.`Id` AS `dtmid`, (CASE WHEN ISNULL(`dtmp`.`IdSample`) THEN `r`.`Name` ELSE CAST(`dtmp`.`IdSample` AS CHAR CHARSET utf8) END) AS `PointName`, (CASE ISNULL(`r`.`Id`) WHEN 0 THEN 1 ELSE 0 END) AS `IsReagent`, `sr`.`ResultStatus` AS `ResultStatus`, (CASE (SELECT");
        sb.AppendLine("    COUNT(`ssr`.`Id`) AS `COUNT(id)`");
        sb.AppendLine("  FROM");
        sb.AppendLine("    `sampleresults` `ssr`");
        sb.AppendLine("  WHERE");
        // IsRepeat is 1 when the same order already has a result created earlier, so the first
        // result of an order gets 0 and every later one gets 1.
        sb.AppendLine("    ((`ssr`.`IdOrder` = `sr`.`IdOrder`) AND (`ssr`.`CreatedOn` < `sr`.`CreatedOn`))) WHEN 0 THEN 0 ELSE 1 END) AS `IsRepeat`, `dtmp`.`PositionNum` AS `positionnum`, `dtm`.`CreatedOn` AS `CreatedOn`, `dtm`.`CreatedBy` AS `CreatedBy`, (SELECT");
        sb.AppendLine("    COUNT(0) AS `COUNT(*)`");
        sb.AppendLine("  FROM");
        sb.AppendLine("    `reactionmixes` `rm`");
        sb.AppendLine("  WHERE");
        // mixcount is a correlated count of the reaction mixes of the task methodic's methodic,
        // computed per row.
        sb.AppendLine("    (`rm`.`IdMethodic` = `dtm`.`IdMethodic`)) AS `mixcount`, `r`.`Id` AS `reagentid`");
        sb.AppendLine("FROM");
        sb.AppendLine("  ((((((((((`devicetaskmethodics` `dtm`");
        sb.AppendLine("  JOIN `devicetaskmethodicpositions` `dtmp` ON ((`dtmp`.`IdTaskMethodic` = `dtm`.`Id`)))");
        // The order join matches on sample and methodic, and the result join on order and task
        // methodic, so only results from this same task methodic are attached; reagent positions
        // get NULLs.
        sb.AppendLine("  LEFT JOIN `sampleorders` `so` ON (((`so`.`IdSample` = `dtmp`.`IdSample`) AND (`dtm`.`IdMethodic` = `so`.`IdMethodic`))))");
        sb.AppendLine("  LEFT JOIN `sampleresults` `sr` ON (((`sr`.`IdOrder` = `so`.`Id`) AND (`sr`.`IdTaskMethodic` = `dtm`.`Id`))))");
        sb.AppendLine("  LEFT JOIN `reagents` `r` ON ((`dtmp`.`IdReagent` = `r`.`Id`)))");
        sb.AppendLine("  JOIN `reagentseries` `s` ON ((`dtm`.`IdSerie` = `s`.`Id`)))");
        sb.AppendLine("  JOIN `methodics` `m` ON ((`m`.`Id` = `dtm`.`IdMethodic`)))");
        sb.AppendLine("  JOIN `methodicgroups` `mg` ON ((`mg`.`Id` = `m`.`IdGroup`)))");
        sb.AppendLine("  JOIN `devicetasks` `dt` ON ((`dt`.`Id` = `dtm`.`IdTask`)))");
        sb.AppendLine("  JOIN `devices` `d` ON ((`d`.`Id` = `dt`.`IdDevice`)))");
        sb.AppendLine("  JOIN `devicemodels` `dm` ON ((`dm`.`Id` = `d`.`IdModel`)))");
        sb.AppendLine("WHERE");
        // Only task methodics with Status above zero are listed; ORDER BY r.Id puts non-reagent
        // positions first, as MySQL sorts NULLs first in ascending order.
        sb.AppendLine("  (`dtm`.`Status` > 0)");
        sb.AppendLine("ORDER BY");
        sb.AppendLine("  `r`.`Id`;");

        sb.AppendLine("CREATE OR REPLACE DEFINER = 'root'@'localhost' VIEW ROTOR_DB_dbo.mixcounts AS SELECT");
        sb.AppendLine("  `reactionmixes`.`IdMethodic` AS `idmethodic`, COUNT(0) AS `mixCount`");
        sb.AppendLine("FROM");
        sb.AppendLine("  `reactionmixes`");
        sb.AppendLine("GROUP BY");
        sb.AppendLine("  `reactionmixes`.`IdMethodic`;");


        sb.AppendLine("CREATE OR REPLACE DEFINER = 'root'@'localhost' VIEW ROTOR_DB_dbo.repeatsstatistics AS SELECT");
        // For example, RepeatCount values 3 and 2 with a mixCount of 2 give 5 - 2 = 3 repeats.
        // Methodics without reaction mixes drop out, because the join below is an inner join.
        sb.AppendLine("  `counter`.`IdMethodic` AS `IdMethodic`, `counter`.`idSerie` AS `idserie`, `counter`.`CreatedBy` AS `CreatedBy`, 'sample' AS `sname`, (SUM(`counter`.`RepeatCount`) - mc.`mixCount`) AS `repeats`");
        sb.AppendLine("FROM");
        // Reads the sampleordersveiw view defined above and sums its RepeatCount over the samples
        // of each methodic, series and creator.
        sb.AppendLine("  (`sampleordersveiw` `counter`");
        sb.AppendLine("  JOIN `mixcounts` `mc` ON ((`mc`.`idmethodic` = `counter`.`IdMethodic`)))");
        sb.AppendLine("GROUP BY");
        sb.AppendLine("  `counter`.`IdMethodic`, `counter`.`idSerie`, `counter`.`CreatedBy`;");


        sb.AppendLine("CREATE OR REPLACE DEFINER = 'root'@'localhost' VIEW ROTOR_DB_dbo.fullstatisticsview AS SELECT");
        // The LEFT JOIN keeps every statisticsview row; repeats is NULL for reagent rows and for
        // groups without repeated samples, because repeatsstatistics only produces sname 'sample'.
        sb.AppendLine("  `s`.`IdMethodic` AS `IdMethodic`, `s`.`Serie` AS `serie`, `s`.`IdSerie` AS `idserie`, `s`.`CreatedBy` AS `createdby`, `s`.`sname` AS `sname`, `s`.`total` AS `total`, `r`.`repeats` AS `repeats`");
        sb.AppendLine("FROM");
        sb.AppendLine("  (`statisticsview` `s`");
        sb.AppendLine("  LEFT JOIN `repeatsstatistics` `r` ON (((`s`.`IdMethodic` = `r`.`IdMethodic`) AND (`s`.`IdSerie` = `r`.`idserie`) AND (`s`.`CreatedBy` = `r`.`CreatedBy`) AND (`s`.`sname` = `r`.`sname`))));");

            return new[] {sb.ToString()};
        }
    }
}
