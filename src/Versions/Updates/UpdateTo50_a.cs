/*
 * Recreates the statisticsbypositions view as one MySQL statement. It gives one row per task
 * methodic position for task methodics with Status above 0. Each row names the device, model,
 * methodic, group, reagent series and the sample or reagent placed there, with the result status
 * and a repeat flag. A UNION adds the same select over the archived task, position, order and
 * result tables, so live and archived runs are read through one view.
 */
using System.Collections.Generic;
using System.Text;
using DataAccess;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    public class UpdateTo50_a : Update2VersionBase.Update
    {


        public override IEnumerable<string> GetDBCommands4Update()
        {
            StringBuilder sb = new StringBuilder("");

            // CREATE OR REPLACE overwrites any existing view of this name. SQL SECURITY DEFINER
            // makes the view read the tables with the definer account's rights.
            sb.AppendLine("CREATE OR REPLACE ALGORITHM=UNDEFINED DEFINER=`root`@`localhost` ");
            sb.AppendLine("SQL SECURITY DEFINER VIEW `statisticsbypositions` AS ");
            sb.AppendLine("select `d`.`Id` AS `DeviceId`,`d`.`Name` AS `DeviceName`, ");
            sb.AppendLine("`dm`.`Id` AS `ModelId`,`dm`.`Name` AS `ModelName`, ");
            sb.AppendLine("`dtm`.`IdMethodic` AS `MethodicId`,`m`.`Name` AS `MethodicName`, ");
            sb.AppendLine("`mg`.`Name` AS `MethodicGroupName`,`m`.`ShortName` AS `MethodicshortName`, ");
            sb.AppendLine("`s`.`Id` AS `SerieId`,`s`.`Serie` AS `serie`,`dtm`.`Id` AS `dtmid`, ");
            // PointName is the reagent name when the position holds no sample, and otherwise the
            // sample id cast to utf8 text, so both branches give a string.
            sb.AppendLine("(case when isnull(`dtmp`.`IdSample`) then `r`.`Name` ");
            sb.AppendLine("else cast(`dtmp`.`IdSample` as char charset utf8) end) AS `PointName`, ");
            // isnull() returns 1 for NULL, so IsReagent is 1 when the position's repeat leads to a
            // reagents row, and 0 when it does not.
            sb.AppendLine("(case isnull(`r`.`Id`) when 0 then 1 else 0 end) AS `IsReagent`, ");
            sb.AppendLine("`sr`.`ResultStatus` AS `ResultStatus`, ");
            // IsRepeat counts earlier results of the same order. With results at t1 < t2 < t3, t1
            // finds 0 and gets 0, while t2 and t3 find 1 and 2 and get 1. A position without a
            // result has a NULL IdOrder, matches nothing and gets 0.
            sb.AppendLine("(case (select count(`ssr`.`Id`) AS `COUNT(id)` ");
            sb.AppendLine("from `sampleresults` `ssr` ");
            sb.AppendLine("where ((`ssr`.`IdOrder` = `sr`.`IdOrder`) and (`ssr`.`CreatedOn` < `sr`.`CreatedOn`))) ");
            sb.AppendLine("when 0 then 0 else 1 end) AS `IsRepeat`,`dtmp`.`PositionNum` AS `positionnum`, ");
            sb.AppendLine("`dtm`.`CreatedOn` AS `CreatedOn`,`dtm`.`CreatedBy` AS `CreatedBy`, ");
            // mixcount is the number of reactionmixes rows for the methodic, so it is the same for
            // every position of a task methodic.
            sb.AppendLine("(select count(0) AS `COUNT(*)` from `reactionmixes` `rm` ");
            sb.AppendLine("where (`rm`.`IdMethodic` = `dtm`.`IdMethodic`)) AS `mixcount`, ");
            sb.AppendLine("`r`.`Id` AS `reagentid` from (((((((((((`devicetaskmethodics` `dtm` ");
            sb.AppendLine("join `devicetaskmethodicpositions` `dtmp` on((`dtmp`.`IdTaskMethodic` = `dtm`.`Id`))) ");
            // Orders and results are left-joined, so reagent positions stay in the view with a
            // NULL ResultStatus. Results are also narrowed to this task methodic.
            sb.AppendLine("left join `sampleorders` `so` on(((`so`.`IdSample` = `dtmp`.`IdSample`) ");
            sb.AppendLine("and (`dtm`.`IdMethodic` = `so`.`IdMethodic`)))) left join `sampleresults` `sr` ");
            sb.AppendLine("on(((`sr`.`IdOrder` = `so`.`Id`) and (`sr`.`IdTaskMethodic` = `dtm`.`Id`)))) ");
            sb.AppendLine("left join `reagentrepeats` `rr` on((`dtmp`.`IdReagentRepeat` = `rr`.`Id`))) ");
            sb.AppendLine("left join `reagents` `r` on((`rr`.`IdReagent` = `r`.`Id`))) ");
            // From here on the joins are inner, so a position is kept only if its series,
            // methodic, group, task, device and model rows all exist.
            sb.AppendLine("join `reagentseries` `s` on((`dtm`.`IdSerie` = `s`.`Id`))) ");
            sb.AppendLine("join `methodics` `m` on((`m`.`Id` = `dtm`.`IdMethodic`))) ");
            sb.AppendLine("join `methodicgroups` `mg` on((`mg`.`Id` = `m`.`IdGroup`))) ");
            sb.AppendLine("join `devicetasks` `dt` on((`dt`.`Id` = `dtm`.`IdTask`))) ");
            sb.AppendLine("join `devices` `d` on((`d`.`Id` = `dt`.`IdDevice`))) ");
            sb.AppendLine("join `devicemodels` `dm` on((`dm`.`Id` = `d`.`IdModel`))) ");
            // UNION, not UNION ALL, drops rows that come out identical. Column names come from the
            // first select, so both selects must keep the same column count and order.
            sb.AppendLine("where (`dtm`.`Status` > 0) union select `d`.`Id` AS `DeviceId`, ");
            sb.AppendLine("`d`.`Name` AS `DeviceName`,`dm`.`Id` AS `ModelId`,`dm`.`Name` AS `ModelName`, ");
            sb.AppendLine("`dtm`.`IdMethodic` AS `MethodicId`,`m`.`Name` AS `MethodicName`, ");
            sb.AppendLine("`mg`.`Name` AS `MethodicGroupName`,`m`.`ShortName` AS `MethodicshortName`, ");
            sb.AppendLine("`s`.`Id` AS `SerieId`,`s`.`Serie` AS `serie`, ");
            sb.AppendLine("`dtm`.`Id` AS `dtmid`,(case when isnull(`dtmp`.`IdSample`) ");
            sb.AppendLine("then `r`.`Name` else cast(`dtmp`.`IdSample` as char charset utf8) end) AS `PointName`, ");
            sb.AppendLine("(case isnull(`r`.`Id`) when 0 then 1 else 0 end) AS `IsReagent`, ");
            sb.AppendLine("`sr`.`ResultStatus` AS `ResultStatus`,(case (select count(`ssr`.`Id`) AS `COUNT(id)` ");
            sb.AppendLine("from `archivedsampleresults` `ssr` where ((`ssr`.`IdOrder` = `sr`.`IdOrder`) ");
            // The archived branch compares results by ACreatedOn and reports ACreatedOn and
            // ACreatedBy as CreatedOn and CreatedBy.
            sb.AppendLine("and (`ssr`.`ACreatedOn` < `sr`.`ACreatedOn`))) when 0 then 0 else 1 end) AS `IsRepeat`, ");
            sb.AppendLine("`dtmp`.`PositionNum` AS `positionnum`,`dtm`.`ACreatedOn` AS `CreatedOn`, ");
            sb.AppendLine("`dtm`.`ACreatedBy` AS `CreatedBy`,(select count(0) AS `COUNT(*)` ");
            sb.AppendLine("from `reactionmixes` `rm` where (`rm`.`IdMethodic` = `dtm`.`IdMethodic`)) AS `mixcount`, ");
            sb.AppendLine("`r`.`Id` AS `reagentid` from (((((((((((`archiveddevicetaskmethodics` `dtm` ");
            sb.AppendLine("join `archiveddevicetaskmethodicpositions` `dtmp` on((`dtmp`.`IdTaskMethodic` = `dtm`.`Id`))) ");
            sb.AppendLine("left join `archivedsampleorders` `so` on(((`so`.`IdSample` = `dtmp`.`IdSample`) ");
            sb.AppendLine("and (`dtm`.`IdMethodic` = `so`.`IdMethodic`)))) left join `archivedsampleresults` `sr` ");
            sb.AppendLine("on(((`sr`.`IdOrder` = `so`.`Id`) and (`sr`.`IdTaskMethodic` = `dtm`.`Id`)))) ");
            sb.AppendLine("left join `reagentrepeats` `rr` on((`dtmp`.`IdReagentRepeat` = `rr`.`Id`))) ");
            sb.AppendLine("left join `reagents` `r` on((`rr`.`IdReagent` = `r`.`Id`))) ");
            sb.AppendLine("join `reagentseries` `s` on((`dtm`.`IdSerie` = `s`.`Id`))) ");
            sb.AppendLine("join `methodics` `m` on((`m`.`Id` = `dtm`.`IdMethodic`))) ");
            sb.AppendLine("join `methodicgroups` `mg` on((`mg`.`Id` = `m`.`IdGroup`))) ");
            sb.AppendLine("join `archiveddevicetasks` `dt` on((`dt`.`Id` = `dtm`.`IdTask`))) ");
            sb.AppendLine("join `devices` `d` on((`d`.`Id` = `dt`.`IdDevice`))) join `devicemodels` `dm` ");
            sb.AppendLine("on((`dm`.`Id` = `d`.`IdModel`))) where (`dtm`.`Status` > 0)");

            return new string[]
            {
                sb.ToString()
            };
        }
    }
}
