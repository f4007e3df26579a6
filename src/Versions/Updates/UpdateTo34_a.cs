/*
 * Creates or replaces the statisticsbypositions view, which gives one row per position of each
 * task methodic whose Status is above 0, for both live and archived tasks. Each row joins the
 * position to its task methodic, device, device model, methodic, methodic group and reagent
 * series, and optionally to the sample order, sample result and reagent. The live and archived
 * halves are two SELECTs combined with UNION, so their columns must stay in the same count and
 * order. The definition is built line by line in a StringBuilder and returned as one statement.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Update2VersionBase;

namespace Rotor.Versions.Updates
{
    public class UpdateTo34_a : Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            #region sql statisticsbypositions

            var sb = new StringBuilder("");
            // SQL SECURITY DEFINER makes the view's query run with the privileges of the
            // root@localhost account named as definer, not those of the caller.
            sb.AppendLine("CREATE OR REPLACE ALGORITHM=UNDEFINED DEFINER=`root`@`localhost` ");
            sb.AppendLine("SQL SECURITY DEFINER VIEW `statisticsbypositions` AS select `d`.`Id` AS `DeviceId`, ");
            sb.AppendLine("`d`.`Name` AS `DeviceName`,`dm`.`Id` AS `ModelId`,`dm`.`Name` AS `ModelName`, ");
            sb.AppendLine("`dtm`.`IdMethodic` AS `MethodicId`,`m`.`Name` AS `MethodicName`, ");
            sb.AppendLine("`mg`.`Name` AS `MethodicGroupName`,`m`.`ShortName` AS `MethodicshortName`, ");
            sb.AppendLine("`s`.`Id` AS `SerieId`,`s`.`Serie` AS `serie`,`dtm`.`Id` AS `dtmid`, ");
            // PointName is the sample Id as text when the position holds a sample, otherwise the
            // reagent's name. When the position has neither, PointName is NULL.
            sb.AppendLine("(case when isnull(`dtmp`.`IdSample`) then `r`.`Name` else ");
            sb.AppendLine("cast(`dtmp`.`IdSample` as char charset utf8) end) AS `PointName`, ");
            // IsReagent is 1 when a reagent row was joined (isnull returns 0) and 0 otherwise.
            sb.AppendLine("(case isnull(`r`.`Id`) when 0 then 1 else 0 end) AS `IsReagent`, ");
            sb.AppendLine("`sr`.`ResultStatus` AS `ResultStatus`, ");
            // IsRepeat is 1 when the same order has an earlier sample result. For example, with
            // results at 10:00 and 11:00, the first counts 0 earlier rows and gets 0, while the
            // second counts 1 and gets 1. With no joined result the comparisons are NULL, the
            // count is 0 and IsRepeat is 0.
            sb.AppendLine("(case (select count(`ssr`.`Id`) AS `COUNT(id)` ");
            sb.AppendLine("from `rotor_db_dbo`.`sampleresults` `ssr` ");
            sb.AppendLine("where ((`ssr`.`IdOrder` = `sr`.`IdOrder`) and ");
            sb.AppendLine("(`ssr`.`CreatedOn` < `sr`.`CreatedOn`))) when 0 then 0 else 1 end) AS `IsRepeat`, ");
            sb.AppendLine("`dtmp`.`PositionNum` AS `positionnum`,`dtm`.`CreatedOn` AS `CreatedOn`, ");
            sb.AppendLine("`dtm`.`CreatedBy` AS `CreatedBy`, ");
            // mixcount is the number of reactionmixes rows for the methodic, repeated on every
            // position row of that methodic.
            sb.AppendLine("(select count(0) AS `COUNT(*)` from `rotor_db_dbo`.`reactionmixes` `rm` where ");
            sb.AppendLine("(`rm`.`IdMethodic` = `dtm`.`IdMethodic`)) AS `mixcount`, ");
            sb.AppendLine("`r`.`Id` AS `reagentid` from (((((((((((`rotor_db_dbo`.`devicetaskmethodics` `dtm` ");
            sb.AppendLine("join `rotor_db_dbo`.`devicetaskmethodicpositions` `dtmp` ");
            sb.AppendLine("on((`dtmp`.`IdTaskMethodic` = `dtm`.`Id`))) ");
            // Left joins keep positions that have no order, result or reagent; those columns come
            // back NULL.
            sb.AppendLine("left join `rotor_db_dbo`.`sampleorders` `so` ");
            sb.AppendLine("on(((`so`.`IdSample` = `dtmp`.`IdSample`) and (`dtm`.`IdMethodic` = `so`.`IdMethodic`)))) ");
            sb.AppendLine("left join `rotor_db_dbo`.`sampleresults` `sr` ");
            sb.AppendLine("on(((`sr`.`IdOrder` = `so`.`Id`) and (`sr`.`IdTaskMethodic` = `dtm`.`Id`)))) ");
            // In the live half the reagent is reached through reagentrepeats, going from the
            // position's IdReagentRepeat to the repeat's IdReagent.
            sb.AppendLine("left join `rotor_db_dbo`.`reagentrepeats` `rr` on((`dtmp`.`IdReagentRepeat` = `rr`.`Id`))) ");
            sb.AppendLine("left join `rotor_db_dbo`.`reagents` `r` on((`rr`.`IdReagent` = `r`.`Id`))) ");
            // These are inner joins, so a position whose series, methodic, group, task, device or
            // model row is missing drops out of the view.
            sb.AppendLine("join `rotor_db_dbo`.`reagentseries` `s` on((`dtm`.`IdSerie` = `s`.`Id`))) ");
            sb.AppendLine("join `rotor_db_dbo`.`methodics` `m` on((`m`.`Id` = `dtm`.`IdMethodic`))) ");
            sb.AppendLine("join `rotor_db_dbo`.`methodicgroups` `mg` on((`mg`.`Id` = `m`.`IdGroup`))) ");
            sb.AppendLine("join `rotor_db_dbo`.`devicetasks` `dt` on((`dt`.`Id` = `dtm`.`IdTask`))) ");
            sb.AppendLine("join `rotor_db_dbo`.`devices` `d` on((`d`.`Id` = `dt`.`IdDevice`))) ");
            sb.AppendLine("join `rotor_db_dbo`.`devicemodels` `dm` on((`dm`.`Id` = `d`.`IdModel`))) ");
            // UNION rather than UNION ALL removes duplicate rows across both halves.
            sb.AppendLine("where (`dtm`.`Status` > 0) union select `d`.`Id` AS `DeviceId`,`d`.`Name` AS `DeviceName`, ");
            sb.AppendLine("`dm`.`Id` AS `ModelId`,`dm`.`Name` AS `ModelName`,`dtm`.`IdMethodic` AS `MethodicId`, ");
            sb.AppendLine("`m`.`Name` AS `MethodicName`,`mg`.`Name` AS `MethodicGroupName`, ");
            sb.AppendLine("`m`.`ShortName` AS `MethodicshortName`,`s`.`Id` AS `SerieId`, ");
            sb.AppendLine("`s`.`Serie` AS `serie`,`dtm`.`Id` AS `dtmid`, ");
            sb.AppendLine("(case when isnull(`dtmp`.`IdSample`) then `r`.`Name` ");
            sb.AppendLine("else cast(`dtmp`.`IdSample` as char charset utf8) end) AS `PointName`, ");
            sb.AppendLine("(case isnull(`r`.`Id`) when 0 then 1 else 0 end) AS `IsReagent`, ");
            sb.AppendLine("`sr`.`ResultStatus` AS `ResultStatus`, ");
            // The archived half compares ACreatedOn, so repeats are judged only among archived
            // results.
            sb.AppendLine("(case (select count(`ssr`.`Id`) AS `COUNT(id)` from `rotor_db_dbo`.`archivedsampleresults` `ssr` ");
            sb.AppendLine("where ((`ssr`.`IdOrder` = `sr`.`IdOrder`) and (`ssr`.`ACreatedOn` < `sr`.`ACreatedOn`))) ");
            sb.AppendLine("when 0 then 0 else 1 end) AS `IsRepeat`,`dtmp`.`PositionNum` AS `positionnum`, ");
            // Archived ACreatedOn and ACreatedBy fill the CreatedOn and CreatedBy columns so both
            // halves line up.
            sb.AppendLine("`dtm`.`ACreatedOn` AS `CreatedOn`,`dtm`.`ACreatedBy` AS `CreatedBy`, ");
            sb.AppendLine("(select count(0) AS `COUNT(*)` from `rotor_db_dbo`.`reactionmixes` `rm` ");
            sb.AppendLine("where (`rm`.`IdMethodic` = `dtm`.`IdMethodic`)) AS `mixcount`, `r`.`Id` AS `reagentid` ");
            sb.AppendLine("from ((((((((((`rotor_db_dbo`.`archiveddevicetaskmethodics` `dtm` ");
            sb.AppendLine("join `rotor_db_dbo`.`archiveddevicetaskmethodicpositions` `dtmp` ");
            sb.AppendLine("on((`dtmp`.`IdTaskMethodic` = `dtm`.`Id`))) ");
            sb.AppendLine("left join `rotor_db_dbo`.`archivedsampleorders` `so` ");
            sb.AppendLine("on(((`so`.`IdSample` = `dtmp`.`IdSample`) and (`dtm`.`IdMethodic` = `so`.`IdMethodic`)))) ");
            sb.AppendLine("left join `rotor_db_dbo`.`archivedsampleresults` `sr` ");
            sb.AppendLine("on(((`sr`.`IdOrder` = `so`.`Id`) and (`sr`.`IdTaskMethodic` = `dtm`.`Id`)))) ");
            // Unlike the live half, archived positions join reagents directly on their own
            // IdReagent.
            sb.AppendLine("left join `rotor_db_dbo`.`reagents` `r` on((`dtmp`.`IdReagent` = `r`.`Id`))) ");
            // Series, methodics, groups, devices and models come from the live tables even for
            // archived tasks.
            sb.AppendLine("join `rotor_db_dbo`.`reagentseries` `s` on((`dtm`.`IdSerie` = `s`.`Id`))) ");
            sb.AppendLine("join `rotor_db_dbo`.`methodics` `m` on((`m`.`Id` = `dtm`.`IdMethodic`))) ");
            sb.AppendLine("join `rotor_db_dbo`.`methodicgroups` `mg` on((`mg`.`Id` = `m`.`IdGroup`))) ");
            sb.AppendLine("join `rotor_db_dbo`.`archiveddevicetasks` `dt` on((`dt`.`Id` = `dtm`.`IdTask`))) ");
            sb.AppendLine("join `rotor_db_dbo`.`devices` `d` on((`d`.`Id` = `dt`.`IdDevice`))) ");
            sb.AppendLine("join `rotor_db_dbo`.`devicemodels` `dm` on((`dm`.`Id` = `d`.`IdModel`))) ");
            sb.AppendLine("where (`dtm`.`Status` > 0);");

            #endregion
            return new[] { sb.ToString() };
        }

    }
}
