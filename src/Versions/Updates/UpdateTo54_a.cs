/*
 * Lists DeviceTaskMethodic as the only entity type this update step returns from
 * GetDBTypes4Update.
 */
using System;
using System.Collections.Generic;
using DataAccess;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    public class UpdateTo54_a : Update2VersionBase.Update
    {
        public override IEnumerable<Type> GetDBTypes4Update()
        {
            return new Type[]
            {
                typeof(DeviceTaskMethodic),
            };
        }
    }
}
