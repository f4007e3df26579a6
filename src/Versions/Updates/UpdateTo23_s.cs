/*
 * Returns the ArchivedSampleResult and ArchivedDeviceTaskMethodic entity types from
 * GetDBTypes4Update, and no SQL command is overridden.
 */
using System;
using System.Collections.Generic;
using Update2VersionBase;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    class UpdateTo23_s : Update
    {
        public override IEnumerable<Type> GetDBTypes4Update()
        {
           return new Type[] { typeof(ArchivedSampleResult),
                               typeof(ArchivedDeviceTaskMethodic)};
        }
    }
}
