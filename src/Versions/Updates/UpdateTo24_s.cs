/*
 * Builds a single command text that redefines the statisticsbypositions view, then drops five
 * other views, and returns it as the only array element. The view is a UNION of two halves with
 * matching column lists. One half reads live task methodics, positions, orders and results, and
 * the other reads their archived tables, while reagents, series, methodics, groups, devices and
 * models are shared. Each row describes one position of a task methodic whose status is above
 * zero.
 */
using System.Collections.Generic;
using System.Text;
using Update2VersionBase;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    class UpdateTo24_s : Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            var commands = new StringBuilder("");

            commands.AppendLine("CREATE OR REPLACE DEFINER = 'root'@'localhost' VIEW rotor_db_dbo.statisticsbypositions AS SELECT");
            // PointName is the sample Id as text when the position holds a sample, and the reagent
            // name otherwise. IsReagent is 1 when a reagent row joined and 0 when r.Id is NULL.
            // For example, a position with IdSample 42 and no reagent gives PointName 42 and
            // IsReagent 0.
            commands.AppendLine("  `d`.`Id` AS `DeviceId`, `d`.`Name` AS `DeviceName`, `dm`.`Id` AS `ModelId`, `dm`.`Name` AS `ModelName`, `dtm`.`IdMethodic` AS `MethodicId`, `m`.`Name` AS `MethodicName`, `mg`.`Name` AS `MethodicGroupName`, `m`.`ShortName` AS `MethodicshortName`, `s`.`Id` AS `SerieId`, `s`.`Serie` AS `serie`, `dtm`.`Id` AS `dtmid`, (CASE WHEN ISNULL(`dtmp`.`IdSample`) THEN `r`.`Name` ELSE CAST(`dtmp`.`IdSample` AS CHAR CHARSET utf8) END) AS `PointName`, (CASE ISNULL(`r`.`Id`) WHEN 0 THEN 1 ELSE 0 END) AS `IsReagent`, `sr`.`ResultStatus` AS `ResultStatus`, (CASE (SELECT");
            // IsRepeat counts earlier results for the same order, so results at times t1 < t2 < t3
            // on one order give 0, 1 and 1. When no result joined, the sr fields are NULL and
            // match nothing, so the count is 0 and IsRepeat is 0.
            commands.AppendLine("    COUNT(`ssr`.`Id`) AS `COUNT(id)`");
            commands.AppendLine("  FROM");
            commands.AppendLine("    `sampleresults` `ssr`");
            commands.AppendLine("  WHERE");
            commands.AppendLine("    ((`ssr`.`IdOrder` = `sr`.`IdOrder`) AND (`ssr`.`CreatedOn` < `sr`.`CreatedOn`))) WHEN 0 THEN 0 ELSE 1 END) AS `IsRepeat`, `dtmp`.`PositionNum` AS `positionnum`, `dtm`.`CreatedOn` AS `CreatedOn`, `dtm`.`CreatedBy` AS `CreatedBy`, (SELECT");
            // mixcount is the number of reaction mixes for the position's methodic, so every row
            // with that methodic carries the same count.
            commands.AppendLine("    COUNT(0) AS `COUNT(*)`");
            commands.AppendLine("  FROM");
            commands.AppendLine("    `reactionmixes` `rm`");
            commands.AppendLine("  WHERE");
            commands.AppendLine("    (`rm`.`IdMethodic` = `dtm`.`IdMethodic`)) AS `mixcount`, `r`.`Id` AS `reagentid`");
            commands.AppendLine("FROM");
            commands.AppendLine("  ((((((((((`devicetaskmethodics` `dtm`");
            commands.AppendLine("  JOIN `devicetaskmethodicpositions` `dtmp` ON ((`dtmp`.`IdTaskMethodic` = `dtm`.`Id`)))");
            // The LEFT JOINs keep positions that have no order, result or reagent, with NULL in
            // those columns. The inner joins that follow drop any position whose task methodic
            // lacks a matching serie, methodic, group, task, device or model.
            commands.AppendLine("  LEFT JOIN `sampleorders` `so` ON (((`so`.`IdSample` = `dtmp`.`IdSample`) AND (`dtm`.`IdMethodic` = `so`.`IdMethodic`))))");
            commands.AppendLine("  LEFT JOIN `sampleresults` `sr` ON (((`sr`.`IdOrder` = `so`.`Id`) AND (`sr`.`IdTaskMethodic` = `dtm`.`Id`))))");
            commands.AppendLine("  LEFT JOIN `reagents` `r` ON ((`dtmp`.`IdReagent` = `r`.`Id`)))");
            commands.AppendLine("  JOIN `reagentseries` `s` ON ((`dtm`.`IdSerie` = `s`.`Id`)))");
            commands.AppendLine("  JOIN `methodics` `m` ON ((`m`.`Id` = `dtm`.`IdMethodic`)))");
            commands.AppendLine("  JOIN `methodicgroups` `mg` ON ((`mg`.`Id` = `m`.`IdGroup`)))");
            commands.AppendLine("  JOIN `devicetasks` `dt` ON ((`dt`.`Id` = `dtm`.`IdTask`)))");
            commands.AppendLine("  JOIN `devices` `d` ON ((`d`.`Id` = `dt`.`IdDevice`)))");
            commands.AppendLine("  JOIN `devicemodels` `dm` ON ((`dm`.`Id` = `d`.`IdModel`)))");
            commands.AppendLine("WHERE");
            commands.AppendLine("  (`dtm`.`Status` > 0)");
            // UNION, not UNION ALL, merges identical rows within and across both halves. It
            // matches columns by position, so both select lists must keep the same count and
            // order.
            commands.AppendLine("UNION");
            commands.AppendLine("SELECT");
            commands.AppendLine("  `d`.`Id` AS `DeviceId`, `d`.`Name` AS `DeviceName`, `dm`.`Id` AS `ModelId`, `dm`.`Name` AS `ModelName`, `dtm`.`IdMethodic` AS `MethodicId`, `m`.`Name` AS `MethodicName`, `mg`.`Name` AS `MethodicGroupName`, `m`.`ShortName` AS `MethodicshortName`, `s`.`Id` AS `SerieId`, `s`.`Serie` AS `serie`, `dtm`.`Id` AS `dtmid`, (CASE WHEN ISNULL(`dtmp`.`IdSample`) THEN `r`.`Name` ELSE CAST(`dtmp`.`IdSample` AS CHAR CHARSET utf8) END) AS `PointName`, (CASE ISNULL(`r`.`Id`) WHEN 0 THEN 1 ELSE 0 END) AS `IsReagent`, `sr`.`ResultStatus` AS `ResultStatus`, (CASE (SELECT");
            commands.AppendLine("    COUNT(`ssr`.`Id`) AS `COUNT(id)`");
            commands.AppendLine("  FROM");
            // This half's IsRepeat compares only archived results, so a live result is never
            // counted against an archived one, and the reverse holds too.
            commands.AppendLine("    `archivedsampleresults` `ssr`");
            commands.AppendLine("  WHERE");
            // The archived tables use ACreatedOn and ACreatedBy, and aliasing them to CreatedOn
            // and CreatedBy lines them up with the live half.
            commands.AppendLine("    ((`ssr`.`IdOrder` = `sr`.`IdOrder`) AND (`ssr`.`ACreatedOn` < `sr`.`ACreatedOn`))) WHEN 0 THEN 0 ELSE 1 END) AS `IsRepeat`, `dtmp`.`PositionNum` AS `positionnum`, `dtm`.`ACreatedOn` AS `CreatedOn`, `dtm`.`ACreatedBy` AS `CreatedBy`, (SELECT");
            commands.AppendLine("    COUNT(0) AS `COUNT(*)`");
            commands.AppendLine("  FROM");
            commands.AppendLine("    `reactionmixes` `rm`");
            commands.AppendLine("  WHERE");
            commands.AppendLine("    (`rm`.`IdMethodic` = `dtm`.`IdMethodic`)) AS `mixcount`, `r`.`Id` AS `reagentid`");
            commands.AppendLine("FROM");
            commands.AppendLine("  ((((((((((`archiveddevicetaskmethodics` `dtm`");
            commands.AppendLine("  JOIN `archiveddevicetaskmethodicpositions` `dtmp` ON ((`dtmp`.`IdTaskMethodic` = `dtm`.`Id`)))");
            commands.AppendLine("  LEFT JOIN `archivedsampleorders` `so` ON (((`so`.`IdSample` = `dtmp`.`IdSample`) AND (`dtm`.`IdMethodic` = `so`.`IdMethodic`))))");
            commands.AppendLine("  LEFT JOIN `archivedsampleresults` `sr` ON (((`sr`.`IdOrder` = `so`.`Id`) AND (`sr`.`IdTaskMethodic` = `dtm`.`Id`))))");
            commands.AppendLine("  LEFT JOIN `reagents` `r` ON ((`dtmp`.`IdReagent` = `r`.`Id`)))");
            commands.AppendLine("  JOIN `reagentseries` `s` ON ((`dtm`.`IdSerie` = `s`.`Id`)))");
            commands.AppendLine("  JOIN `methodics` `m` ON ((`m`.`Id` = `dtm`.`IdMethodic`)))");
            commands.AppendLine("  JOIN `methodicgroups` `mg` ON ((`mg`.`Id` = `m`.`IdGroup`)))");
            commands.AppendLine("  JOIN `archiveddevicetasks` `dt` ON ((`dt`.`Id` = `dtm`.`IdTask`)))");
            commands.AppendLine("  JOIN `devices` `d` ON ((`d`.`Id` = `dt`.`IdDevice`)))");
            commands.AppendLine("  JOIN `devicemodels` `dm` ON ((`dm`.`Id` = `d`.`IdModel`)))");
            commands.AppendLine("WHERE");
            commands.AppendLine("  (`dtm`.`Status` > 0);");

            // The new view names none of the dropped views, so dropping them afterwards leaves it
            // intact. IF EXISTS keeps a missing view from raising an error.
            commands.AppendLine("DROP VIEW IF EXISTS fullstatisticsview;");
            commands.AppendLine("DROP VIEW IF EXISTS mixcounts;");
            commands.AppendLine("DROP VIEW IF EXISTS repeatsstatistics;");
            commands.AppendLine("DROP VIEW IF EXISTS sampleordersveiw;");
            commands.AppendLine("DROP VIEW IF EXISTS statisticsview;");

            return new string[] { commands.ToString() };
        }
    }
}
