/*
 * Names SampleOrder as the single entity type for the type-based update step.
 */
using System.Collections.Generic;

namespace Rotor.Versions.Updates
{
    class UpdateTo15a : Update2VersionBase.Update
    {
        public override IEnumerable<System.Type> GetDBTypes4Update()
        {
            return new[] { typeof(DataAccess.Entities.SampleOrder) };
        }
    }
}
