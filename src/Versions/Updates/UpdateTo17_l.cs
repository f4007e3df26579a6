/*
 * Names ResultFunctionParameterValue as the single entity type for the type-based update step.
 */
using System.Collections.Generic;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    class UpdateTo17_l : Update2VersionBase.Update
    {
        public override IEnumerable<System.Type> GetDBTypes4Update()
        {
            return new [] { typeof(ResultFunctionParameterValue) };
        }
    }
}
