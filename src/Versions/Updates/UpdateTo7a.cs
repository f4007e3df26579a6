using System;
using System.Collections.Generic;

using DataAccess.Entities;
using Update2VersionBase;

namespace Rotor.Versions.Updates
{
    class UpdateTo7a : Update
    {
        /// <summary>
        /// Метод должен возвращать тиы сущностей, которые участвуют в обновлении
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Type> GetDBTypes4Update()
        {
            // The Tests table is listed after the matrix index named below has been dropped.
            return new Type[] { typeof(Test) };
        }

        /// <summary>
        /// Метод должен возвращать команды, которые обеспечивают выполнения обновления
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<string> GetDBCommands4Update()
        {
            // This drops the same index as the earlier step that called sp_DropIndex on Tests.
            // Running it again depends on how the procedure handles an index that is already gone.
            return new[]
            {
                @"CALL sp_DropIndex  (""ROTOR_DB_dbo"",""Tests"",""FK_Test_ResultInterpretationMatrix"");"
            };
        }
    }
}
