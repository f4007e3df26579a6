/*
 * Saves two reagent series of one methodic with status 0, one expired yesterday and one expiring
 * in 30 days, then calls SchedulerTaskList.CheckSeriesStatus. The test polls for up to 20 seconds,
 * since the status can change after the call returns. The expired series must end with status 2,
 * and the valid one must stay at 0.
 */
using System;
using System.Diagnostics;
using System.Threading;
using DataAccess.Entities;
using Rotor.Helpers;
using Xunit;

namespace Rotor.Tests
{
    [Collection("Database")]
    public class SeriesStatusTests
    {
        public SeriesStatusTests(DatabaseFixture fixture)
        {
        }

        [Fact]
        public void CheckSeriesStatusMarksTheExpiredNewSerieOver()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 10);
            var methodic = new Methodic { Name = tag, ShortName = tag, Status = 1 };
            methodic.Save();
            var expired = new ReagentSerie { IdMethodic = methodic.Id, Serie = "E" + tag, ExpirationOn = DateTime.Today.AddDays(-1), Status = 0 };
            var valid = new ReagentSerie { IdMethodic = methodic.Id, Serie = "V" + tag, ExpirationOn = DateTime.Today.AddDays(30), Status = 0 };
            expired.Save();
            valid.Save();

            SchedulerTaskList.CheckSeriesStatus();

            var watch = Stopwatch.StartNew();
            // The poll checks every 100 ms. If the timeout passes with the status unchanged, the
            // assertion below reports it.
            while (ReagentSerie.SingleOrDefault(o => o.Id == expired.Id).Status == 0 && watch.Elapsed < TimeSpan.FromSeconds(20))
                Thread.Sleep(100);
            Assert.Equal(2, ReagentSerie.SingleOrDefault(o => o.Id == expired.Id).Status);
            Assert.Equal(0, ReagentSerie.SingleOrDefault(o => o.Id == valid.Id).Status);
        }
    }
}
