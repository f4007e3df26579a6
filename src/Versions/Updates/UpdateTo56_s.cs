/*
 * Widens name-like columns on eight tables to NVARCHAR(1024) NOT NULL, with each ALTER statement
 * as its own array element.
 */
using System.Collections.Generic;
using Update2VersionBase;

namespace Rotor.Versions.Updates
{
    public class UpdateTo56_s : Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            // NOT NULL is restated because MODIFY replaces the column definition, and leaving it
            // out would make the columns nullable. In MySQL, NVARCHAR is VARCHAR with the national
            // (utf8) character set.
            return new[] 
            {
                @"ALTER TABLE `ConfigurableParameters` MODIFY `Name` NVARCHAR(1024) NOT NULL, MODIFY `Designation` NVARCHAR(1024) NOT NULL ;",
                @"ALTER TABLE `ReactionMixes` MODIFY `Name` NVARCHAR(1024) NOT NULL, MODIFY `Designation` NVARCHAR(1024) NOT NULL;",
                @"ALTER TABLE `ResultFunctionParameters` MODIFY `Name` NVARCHAR(1024) NOT NULL, MODIFY `Designation` NVARCHAR(1024) NOT NULL;",
                @"ALTER TABLE `ResultInterpretationMatrices` MODIFY `Name` NVARCHAR(1024) NOT NULL;",
                @"ALTER TABLE `AnalisysTemplates` MODIFY `Name` NVARCHAR(1024) NOT NULL, MODIFY `DeviceModelName` NVARCHAR(1024) NOT NULL;",
                @"ALTER TABLE `Biomaterials` MODIFY `Name` NVARCHAR(1024) NOT NULL, MODIFY `Designation` NVARCHAR(1024) NOT NULL;",
                @"ALTER TABLE `ChannelSettings` MODIFY `ChannelName` NVARCHAR(1024) NOT NULL;",
                @"ALTER TABLE `Channels` MODIFY `Name` NVARCHAR(1024) NOT NULL;"
            };
        }
    }
}
