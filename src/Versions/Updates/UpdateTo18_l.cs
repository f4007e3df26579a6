/*
 * Builds one MySQL statement that defines the SampleOrder_ByTask view and returns it as the only
 * command from GetDBCommands4Update. The view pairs each sample order with the device task
 * methodic that placed the order's sample under the same methodic.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Update2VersionBase;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    class UpdateTo18_l : Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            var commands = new StringBuilder("");
            // An order row appears once per matching position. If sample 7 sits in two positions
            // of task methodic 12 and has an order for that methodic, the view yields two
            // identical rows. CREATE OR REPLACE lets a rerun overwrite the view.
            commands.AppendLine("CREATE OR REPLACE ALGORITHM=UNDEFINED DEFINER=`root`@`localhost` SQL SECURITY DEFINER VIEW `SampleOrder_ByTask` AS select `rotor_db_dbo`.`sampleorders`.`Id` AS `Id`,`rotor_db_dbo`.`sampleorders`.`IdSample` AS `IdSample`,`rotor_db_dbo`.`sampleorders`.`IdMethodic` AS `IdMethodic`,`rotor_db_dbo`.`sampleorders`.`Status` AS `Status`,`rotor_db_dbo`.`sampleorders`.`Reason` AS `Reason`,`rotor_db_dbo`.`sampleorders`.`Comments` AS `Comments`,`rotor_db_dbo`.`sampleorders`.`CreatedOn` AS `CreatedOn`,`rotor_db_dbo`.`sampleorders`.`ModifiedOn` AS `ModifiedOn`,`rotor_db_dbo`.`sampleorders`.`CreatedBy` AS `CreatedBy`,`rotor_db_dbo`.`sampleorders`.`ModifiedBy` AS `ModifiedBy`,`rotor_db_dbo`.`sampleorders`.`LisUserField` AS `LisUserField`,`rotor_db_dbo`.`devicetaskmethodics`.`IdTask` AS `IdTask`, `rotor_db_dbo`.`devicetaskmethodics`.`Id` AS `IdTaskMethodic` from (((`rotor_db_dbo`.`samples` join `rotor_db_dbo`.`devicetaskmethodicpositions` on((`rotor_db_dbo`.`samples`.`Id` = `rotor_db_dbo`.`devicetaskmethodicpositions`.`IdSample`))) join `rotor_db_dbo`.`devicetaskmethodics` on((`rotor_db_dbo`.`devicetaskmethodicpositions`.`IdTaskMethodic` = `rotor_db_dbo`.`devicetaskmethodics`.`Id`))) join `rotor_db_dbo`.`sampleorders` on(((`rotor_db_dbo`.`sampleorders`.`IdSample` = `rotor_db_dbo`.`samples`.`Id`) and (`rotor_db_dbo`.`sampleorders`.`IdMethodic` = `rotor_db_dbo`.`devicetaskmethodics`.`IdMethodic`))))");
            return new string[] { commands.ToString() };
        }
    }
}
