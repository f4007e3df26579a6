/*
 * Lists the eleven archive entity types, from ArchivedSample to ArchivedGraphComponentValue, as
 * the types taking part in this update; it overrides no command method, and UpdateTo7_l and
 * UpdateTo8_l issue SQL against these archive tables.
 */
using System;
using System.Collections.Generic;

using DataAccess.Entities;
using Update2VersionBase;

namespace Rotor.Versions.Updates
{
    public class UpdateTo4_l : Update
    {
        /// <summary>
        /// Метод должен возвращать типы сущностей, которые участвуют в обновлении
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<Type> GetDBTypes4Update()
        {
            return new Type[] { typeof(ArchivedSample), typeof(ArchivedDeviceTask), typeof(ArchivedDeviceTaskMethodic), typeof(ArchivedDeviceTaskMethodicPosition), 
            typeof(ArchivedSampleOrder), typeof(ArchivedSampleResult), typeof(ArchivedSampleResultSet), typeof(ArchivedRunResult), typeof(ArchivedRunResultSet),
            typeof(ArchivedResultFunctionParameterValue), typeof(ArchivedGraphComponentValue)};
        }
    }
}
