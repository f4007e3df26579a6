/*
 * Returns one statement that redefines Methodics.Code as a VARCHAR(255) column that accepts NULL
 * and defaults to NULL, so rows inserted without a Code get NULL.
 */
using System.Collections.Generic;
using System.Text;
using Update2VersionBase;

namespace Rotor.Versions.Updates
{
    class UpdateTo21_s : Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            var commands = new StringBuilder("");

            commands.AppendLine("ALTER TABLE Methodics MODIFY COLUMN Code VARCHAR (255) DEFAULT NULL;");

            return new string[] { commands.ToString() };
        }
    }
}
