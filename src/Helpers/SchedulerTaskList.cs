/*
 * Updates reagent series statuses in the database by expiry date on a repeating schedule: new (0)
 * series past expiration become 2, and series at 2 expired longer than SerieIsOverIgnoredDays
 * become 3.
 */
using System;
using System.Linq;
using DataAccess.Entities;
using SubSonic.Schema;
using Utilities.TaskScheduler;
using SubSonic.Query;
using Rotor.Properties;
using DataAccess;

namespace Rotor.Helpers
{
    public static class SchedulerTaskList
    {
        const long CheckSeriesStatusPeriod = 60000;

        const int SerieStatusNew = 0;
        const int SerieStatusOver = 2;
        const int SerieStatusOperatedOver = 3;

        public static void CheckSeriesStatus()
        {
            TaskScheduler.Add(1, checkSeriesStatus);
        }
      
        private static void checkSeriesStatus(TimerTask task)
        {
            DataAccess.Entities.ROTOR_DB_dboDB db = new ROTOR_DB_dboDB();
            

            //новые серии кончились:
            int res = db.Update<ReagentSerie>().Set(ReagentSeriesTable.StatusColumn).EqualTo(SerieStatusOver).Where(o => o.ExpirationOn < System.DateTime.Today && o.Status == SerieStatusNew).Execute();

            //кончились и находятся в таком состоянии уже больше дня:
            DateTime ignoredDays = System.DateTime.Today.AddDays(- (Settings.Default.SerieIsOverIgnoredDays));
            // Runs after the first update, so a new series that expired long ago goes from 0 to 2
            // to 3 in one pass.
            res = db.Update<ReagentSerie>().Set(ReagentSeriesTable.StatusColumn).EqualTo(SerieStatusOperatedOver).Where(o => o.ExpirationOn < ignoredDays && o.Status == SerieStatusOver).Execute();

            // Delay is 60000 times SerieStatusCheckPeriod, so 5 gives 300000; if an update throws,
            // this line is not reached and no further run is scheduled.
            TaskScheduler.Add(CheckSeriesStatusPeriod * Settings.Default.SerieStatusCheckPeriod, checkSeriesStatus);
        }
            
        
    }
}
