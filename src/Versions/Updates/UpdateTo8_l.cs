/*
 * Returns eleven SQL statements that redefine the Id column of each archive table as BIGINT(20)
 * NOT NULL, one table per statement.
 */
using System.Collections.Generic;

using DataAccess.Entities;
using Update2VersionBase;

namespace Rotor.Versions.Updates
{
    /// <summary>
    /// Overrides only GetDBCommands4Update and names no entity types.
    /// </summary>
    public class UpdateTo8_l : Update
    {
        /// <summary>
        /// Метод должен возвращать команды, которые обеспечивают выполнения обновления
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<string> GetDBCommands4Update()
        {
            // MODIFY COLUMN replaces the full column definition, so if Id was AUTO_INCREMENT
            // before, that attribute is dropped and inserts into these tables must supply Id
            // values themselves; UpdateTo3_l applies the same change to Graphs and
            // GraphComponents.
            return new[]
                       {
                           "ALTER TABLE ArchivedSamples MODIFY COLUMN Id BIGINT(20) NOT NULL;",
                           "ALTER TABLE ArchivedDeviceTasks MODIFY COLUMN Id BIGINT(20) NOT NULL;",
                           "ALTER TABLE ArchivedDeviceTaskMethodics MODIFY COLUMN Id BIGINT(20) NOT NULL;",
                           "ALTER TABLE ArchivedDeviceTaskMethodicPositions MODIFY COLUMN Id BIGINT(20) NOT NULL;",
                           "ALTER TABLE ArchivedSampleOrders MODIFY COLUMN Id BIGINT(20) NOT NULL;",
                           "ALTER TABLE ArchivedSampleResults MODIFY COLUMN Id BIGINT(20) NOT NULL;",
                           "ALTER TABLE ArchivedSampleResultSets MODIFY COLUMN Id BIGINT(20) NOT NULL;",
                           "ALTER TABLE ArchivedRunResults MODIFY COLUMN Id BIGINT(20) NOT NULL;",
                           "ALTER TABLE ArchivedRunResultSets MODIFY COLUMN Id BIGINT(20) NOT NULL;",
                           "ALTER TABLE ArchivedResultFunctionParameterValues MODIFY COLUMN Id BIGINT(20) NOT NULL;",
                           "ALTER TABLE ArchivedGraphComponentValues MODIFY COLUMN Id BIGINT(20) NOT NULL;"
                       };

        }
    }
}
