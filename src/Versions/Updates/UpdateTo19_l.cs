/*
 * Returns just the DeviceTask entity type from GetDBTypes4Update, and no other member is
 * overridden.
 */
using System;
using System.Collections.Generic;
using Update2VersionBase;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    class UpdateTo19_l : Update
    {
        public override IEnumerable<Type> GetDBTypes4Update()
        {
            return new Type[] { typeof(DeviceTask) };
        }
    }
}
