using System;
using System.Collections.Generic;

using DataAccess.Entities;
using Update2VersionBase;

namespace Rotor.Versions.Updates
{
    public class UpdateTo4 : Update
    {
        /// <summary>
        /// Метод должен возвращать типы сущностей, которые участвуют в обновлении
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Type> GetDBTypes4Update()
        {
            // The sample table is listed for this step.
            return new Type[] { typeof(Sample) };
        }
    }
}
