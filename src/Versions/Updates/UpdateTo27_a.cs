/*
 * Inserts one placeholder Biomaterials row with a fixed Id of 1, SystemType 0, current timestamps
 * and empty CreatedBy and ModifiedBy. Because the Id is explicit, the insert fails if a row with
 * Id 1 already exists.
 */
using System.Collections.Generic;
using System.Text;
using Update2VersionBase;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    public class UpdateTo27_a : Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            var sb = new StringBuilder("");
            sb.AppendLine("INSERT INTO `ROTOR_DB_dbo`.`Biomaterials` (Id, Name, Designation, SystemType, CreatedOn, ModifiedOn, CreatedBy, ModifiedBy, Code) VALUES (1, 'Не определён', 'NotDetermined', 0, Now(), Now(), '', '', 'NotDetermined');");
            return new[] { sb.ToString() };
        }
    }
}
