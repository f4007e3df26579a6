/*
 * Replaces the saved sample import schema in the application settings with a newly constructed
 * instance and persists it with Save.
 */
using DataAccess;
using DataAccess.DataAccess;
using DataAccess.Entities;
using MySql.Data.MySqlClient;

namespace Rotor.Versions.Updates
{
    class UpdateTo10_s : Update2VersionBase.Update
    {
        public override void FreeStyleUpdate()
        {
            Rotor.Properties.Settings.Default.SampleImportSchema = new Rotor.Helpers.SampleImportSchema();
            Rotor.Properties.Settings.Default.Save();

        }
    }
}
