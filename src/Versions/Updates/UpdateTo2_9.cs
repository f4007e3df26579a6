/*
 * Reports entity types to the base Update class: SampleOrder in one step, and in the other the
 * live and archived task types together with the live and archived task methodic position types.
 */
using System;
using System.Collections.Generic;
using Update2VersionBase;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    public class UpdateTo29_a : Update
    {
        public override IEnumerable<Type> GetDBTypes4Update()
        {
            return new Type[] { typeof(SampleOrder) };
        }
    }

    class UpdateTo29_l : Update
    {
        public override IEnumerable<Type> GetDBTypes4Update()
        {
            return new Type[] { typeof(DeviceTask), typeof(ArchivedDeviceTask), typeof(DeviceTaskMethodicPosition), typeof(ArchivedDeviceTaskMethodicPosition) };
        }
    }
}
