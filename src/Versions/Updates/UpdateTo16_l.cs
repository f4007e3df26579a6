/*
 * Returns SQL that creates or replaces the SampleResult_ByTask view, adding the result's
 * IdTaskMethodic to the columns of the definition in UpdateTo14_l.
 */
using System.Collections.Generic;
using DataAccess;
using DataAccess.DataAccess;
using DataAccess.Entities;
using MySql.Data.MySqlClient;
using System.Text;
using System.Windows;
using Rotor.Reports;

namespace Rotor.Versions.Updates
{
    class UpdateTo16_l : Update2VersionBase.Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            StringBuilder sb = new StringBuilder("");
            // Both statements use OR REPLACE, so whichever runs later defines the view;
            // sampleresults must already have an IdTaskMethodic column, or creating the view
            // fails.
            sb.AppendLine("CREATE OR REPLACE ALGORITHM=UNDEFINED DEFINER=`root`@`localhost` SQL SECURITY DEFINER VIEW `SampleResult_ByTask` AS select `sr`.`Id` AS `Id`,`sr`.`IdOrder` AS `IdOrder`,`sr`.`IdTask` AS `IdTask`,`sr`.`IdTaskMethodic` AS `IdTaskMethodic`,`sr`.`ResultStatus` AS `ResultStatus`,`sr`.`CreatedOn` AS `CreatedOn`,`sr`.`ModifiedOn` AS `ModifiedOn`,`sr`.`CreatedBy` AS `CreatedBy`,`sr`.`ModifiedBy` AS `ModifiedBy`,`s`.`Prefix` AS `Prefix`,`s`.`Number` AS `Number`,`s`.`Suffix` AS `Suffix`,`m`.`ShortName` AS `MethodicName`,`m`.`Id` AS `IdMethodic`,`s`.`Id` AS `IdSample` from (((`sampleresults` `sr` join `sampleorders` `so` on((`sr`.`IdOrder` = `so`.`Id`))) join `samples` `s` on((`so`.`IdSample` = `s`.`Id`))) join `methodics` `m` on((`so`.`IdMethodic` = `m`.`Id`)))");
            return new[] { sb.ToString() };
        }
    }
}
