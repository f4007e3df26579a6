/*
 * Lists ArchivedRunResult as the only entity type this update step hands to its base class through
 * GetDBTypes4Update.
 */
using System;
using System.Collections.Generic;
using DataAccess;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    public class UpdateTo45_a : Update2VersionBase.Update
    {
      
        public override IEnumerable<Type> GetDBTypes4Update()
        {
            
            return new Type[]
            {
                
                  typeof(ArchivedRunResult)
                
            };
            

         }
    }
}
