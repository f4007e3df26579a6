/*
 * Returns SQL that creates or replaces the SampleResult_ByTask view, which pairs each sample
 * result with its sample's prefix, number and suffix and its methodic's short name.
 */
using System.Collections.Generic;
using System.Text;
using DataAccess.Entities;
using Rotor.Reports;

namespace Rotor.Versions.Updates
{
    class UpdateTo14_l : Update2VersionBase.Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            StringBuilder sb = new StringBuilder("");
            // The inner joins run from result to order to sample and methodic, so a result whose
            // order, sample or methodic is missing does not appear in the view.
            sb.AppendLine("CREATE OR REPLACE ALGORITHM=UNDEFINED DEFINER=`root`@`localhost` SQL SECURITY DEFINER VIEW `SampleResult_ByTask` AS select `sr`.`Id` AS `Id`,`sr`.`IdOrder` AS `IdOrder`,`sr`.`IdTask` AS `IdTask`,`sr`.`ResultStatus` AS `ResultStatus`,`sr`.`CreatedOn` AS `CreatedOn`,`sr`.`ModifiedOn` AS `ModifiedOn`,`sr`.`CreatedBy` AS `CreatedBy`,`sr`.`ModifiedBy` AS `ModifiedBy`,`s`.`Prefix` AS `Prefix`,`s`.`Number` AS `Number`,`s`.`Suffix` AS `Suffix`,`m`.`ShortName` AS `MethodicName`,`m`.`Id` AS `IdMethodic`,`s`.`Id` AS `IdSample` from (((`sampleresults` `sr` join `sampleorders` `so` on((`sr`.`IdOrder` = `so`.`Id`))) join `samples` `s` on((`so`.`IdSample` = `s`.`Id`))) join `methodics` `m` on((`so`.`IdMethodic` = `m`.`Id`)));");
            return new[] { sb.ToString() };
        }
    }
}
