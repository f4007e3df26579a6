/*
 * Supplies one command that drops the statisticsbypositions view; IF EXISTS lets it succeed when
 * no such view exists.
 */
using System.Collections.Generic;
using DataAccess;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    public class UpdateTo40_1_a : Update2VersionBase.Update
    {


        public override IEnumerable<string> GetDBCommands4Update()
        {
            return new string[]
            {
                "DROP VIEW IF EXISTS `statisticsbypositions`;"
            };
        }
    }
}
