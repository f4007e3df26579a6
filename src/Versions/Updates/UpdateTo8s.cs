using System;
using System.Collections.Generic;

using DataAccess.Entities;
using Update2VersionBase;

namespace Rotor.Versions.Updates
{
    class UpdateTo8s : Update
    {
        /// <summary>
        /// Метод должен возвращать типы сущностей, которые участвуют в обновлении
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Type> GetDBTypes4Update()
        {
            // The sample results table is listed for this step.
            return new Type[] { typeof(SampleResult) };
        }
    }
}
