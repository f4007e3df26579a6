/*
 * Its free-style update step has an empty body and makes no changes.
 */
using DataAccess;
using DataAccess.DataAccess;
using DataAccess.Entities;
using MySql.Data.MySqlClient;

namespace Rotor.Versions.Updates
{
    class UpdateTo19_s : Update2VersionBase.Update
    {
        public override void FreeStyleUpdate()
        {
        }
    }
}
