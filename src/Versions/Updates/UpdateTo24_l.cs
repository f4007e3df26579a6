/*
 * Names the ArchivedDeviceTask entity type as the single type this update step reports to the base
 * Update class.
 */
using System;
using System.Collections.Generic;
using Update2VersionBase;
using System.Data.SqlClient;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    class UpdateTo24_l : Update
    {
        public override IEnumerable<Type> GetDBTypes4Update()
        {
            return new Type[] { typeof(ArchivedDeviceTask) };
        }
    }
}
