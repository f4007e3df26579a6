/*
 * Runs its update step by calling ReportsManager.UpdateStatisticsReport and overrides no SQL or
 * type list.
 */
using DataAccess;
using DataAccess.DataAccess;
using DataAccess.Entities;
using MySql.Data.MySqlClient;
using System.Windows;
using Rotor.Reports;

namespace Rotor.Versions.Updates
{
    class UpdateTo16_s : Update2VersionBase.Update
    {
        public override void FreeStyleUpdate()
        {
            Rotor.Reports.ReportsManager.UpdateStatisticsReport();
        }
    }
}
