using System;
using System.Collections.Generic;

using DataAccess.Entities;
using Update2VersionBase;

namespace Rotor.Versions.Updates
{
    public class UpdateTo4a : Update
    {
        /// <summary>
        /// Метод должен возвращать команды, которые обеспечивают выполнения обновления
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<string> GetDBCommands4Update()
        {
            // The stored procedure takes the schema, the table and the index name, in that order.
            // The two calls are independent of each other.
            return new[]
                       {
                           @"CALL sp_DropIndex  (""ROTOR_DB_dbo"",""Tests"",""FK_Test_ResultInterpretationMatrix"");",
                           @"CALL sp_DropIndex  (""ROTOR_DB_dbo"",""EnumerableValues"",""FK_EnumerableValue_Test"");"
                       };
        }

        /// <summary>
        /// Метод должен возвращать типы сущностей, которые участвуют в обновлении
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Type> GetDBTypes4Update()
        {
            // The Tests and EnumerableValues tables are listed here, after their old indexes have
            // been dropped by the commands above.
            return new Type[] { typeof(Test), typeof(EnumerableValue) };
        }
    }
}
