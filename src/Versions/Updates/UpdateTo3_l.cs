/*
 * Names five entity types for this update and returns five SQL statements that remove the link
 * from ResultFunctionParameterValues to its parameter and redefine the Id columns of Graphs and
 * GraphComponents.
 */
using System;
using System.Collections.Generic;

using DataAccess.Entities;
using Update2VersionBase;

namespace Rotor.Versions.Updates
{
    public class UpdateTo3_l : Update
    {
        /// <summary>
        /// Метод должен возвращать типы сущностей, которые участвуют в обновлении
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Type> GetDBTypes4Update()
        {
            return new Type[] { typeof(DeviceTask), typeof(ResultFunctionParameter), typeof(ResultFunctionParameterValue), typeof(Graph), typeof(GraphComponent) };
        }

        /// <summary>
        /// Метод должен возвращать команды, которые обеспечивают выполнения обновления
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<string> GetDBCommands4Update()
        {
            // The foreign key goes first, then its index, then the column, since MySQL refuses to
            // drop an index a foreign key still needs. MODIFY COLUMN restates the whole
            // definition, so an AUTO_INCREMENT on Id that is not repeated here is removed.
            return new string[] { "ALTER TABLE ResultFunctionParameterValues DROP FOREIGN KEY FK_ResultFunctionParameterValue_ResultFunctionParameter;",
                "ALTER TABLE ResultFunctionParameterValues DROP INDEX FK_ResultFunctionParameterValue_ResultFunctionParameter;",
                "ALTER TABLE ResultFunctionParameterValues DROP COLUMN IdResultFunctionParameter;",
                "ALTER TABLE Graphs MODIFY COLUMN Id BIGINT(20) NOT NULL;",
                "ALTER TABLE GraphComponents MODIFY COLUMN Id BIGINT(20) NOT NULL;"
            };
        }
    }
}
