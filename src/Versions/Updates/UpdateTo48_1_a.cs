using System;
using System.Collections.Generic;
using DataAccess;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    /// <summary>
    /// This update step brings the archived function parameter value table in line with its mapped
    /// type.
    /// </summary>
    public class UpdateTo48_1_a : Update2VersionBase.Update
    {
        public override IEnumerable<Type> GetDBTypes4Update()
        {
            return new Type[]
            {
                typeof(ArchivedResultFunctionParameterValue),
            };
        }
    }
}
