/*
 * Names Channel as the single entity type for the type-based update step.
 */
using System.Collections.Generic;
using DataAccess.Entities;
using DataAccess;

namespace Rotor.Versions.Updates
{
    public class UpdateTo16a : Update2VersionBase.Update
    {
        public override IEnumerable<System.Type> GetDBTypes4Update()
        {
            return new [] { typeof(Channel) };
        }
    }
}
