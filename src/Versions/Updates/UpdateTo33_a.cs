/*
 * Names DeviceTaskMethodicPosition as the single entity type this update step reports to the base
 * Update class.
 */
using System;
using System.Collections.Generic;
using DataAccess.Entities;
using Update2VersionBase;

namespace Rotor.Versions.Updates
{
    public class UpdateTo33_a : Update
    {
        public override IEnumerable<Type> GetDBTypes4Update()
        {
            return new Type[] { typeof(DeviceTaskMethodicPosition) };
        }
    }
}
