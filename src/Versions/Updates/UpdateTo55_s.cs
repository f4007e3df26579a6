/*
 * Names DeviceTaskMethodicPosition as the single entity type this update step reports to the base
 * Update class.
 */
using System;
using System.Collections.Generic;
using Update2VersionBase;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    public class UpdateTo55_s : Update
    {
        public override IEnumerable<Type> GetDBTypes4Update()
        {
            return new Type[] { typeof(DeviceTaskMethodicPosition) };
        }
    }
}
