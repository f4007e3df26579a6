using System;
using System.Collections.Generic;

using DataAccess.Entities;
using Update2VersionBase;

namespace Rotor.Versions.Updates
{
    class UpdateTo8a : Update
    {
        /// <summary>
        /// Метод должен возвращать типы сущностей, которые участвуют в обновлении
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Type> GetDBTypes4Update()
        {
            // Result sets, patients, users and biomaterials are listed for this step.
            return new Type[] { typeof(SampleResultSet), typeof(RunResultSet), typeof(Patient), typeof(User), typeof(Biomaterial) };
        }
    }
}
