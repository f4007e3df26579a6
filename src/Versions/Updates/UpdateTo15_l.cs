/*
 * Names DeviceTask and Reagent as the entity types for the type-based update step.
 */
using System.Collections.Generic;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    class UpdateTo15_l : Update2VersionBase.Update
    {
        public override IEnumerable<System.Type> GetDBTypes4Update()
        {
            return new [] { typeof(DeviceTask), typeof(Reagent) };
        }
    }
}
