using System;
using System.Collections.Generic;

using DataAccess.Entities;
using Update2VersionBase;

namespace Rotor.Versions.Updates
{
    public class UpdateTo2 : Update
    {
        /// <summary>
        /// Метод должен возвращать типы сущностей, которые участвуют в обновлении
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Type> GetDBTypes4Update()
        {
            // The reagent series and methodic tables are listed for this step, which has no SQL
            // commands of its own.
            return new Type[] { typeof(ReagentSerie), typeof(Methodic) };
        }
    }
}
