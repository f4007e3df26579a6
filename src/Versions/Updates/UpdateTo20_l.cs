/*
 * Names the DeviceTask entity type as the single type this update step reports to the base Update
 * class.
 */
using System;
using System.Collections.Generic;
using DataAccess.Entities;
using Update2VersionBase;
using System.Data.SqlClient;

namespace Rotor.Versions.Updates
{
    class UpdateTo20_l : Update
    {
        public override IEnumerable<Type> GetDBTypes4Update()
        {
            return new Type[] { typeof(DeviceTask) };
        }
    }
}
