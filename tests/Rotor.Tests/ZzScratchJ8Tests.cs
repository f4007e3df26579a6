using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Entities;
using DataAccess.Providers;
using SubSonic.DataProviders;
using SubSonic.Query;
using Xunit;

namespace Rotor.Tests
{
    [Collection("Database")]
    public class ZzScratchJ8Tests
    {
        public ZzScratchJ8Tests(DatabaseFixture f) { }

        [Fact]
        public void DoneListSerieJoin()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var provider = new ROTOR_DB_dboDB().Provider;
            DeviceTask task; ReagentSerie serie;
            using (new SharedDbConnectionScope(provider))
            {
                new CodingHorror(provider, "SET FOREIGN_KEY_CHECKS = 0").Execute();
                serie = new ReagentSerie { IdMethodic = 1, Serie = tag, ExpirationOn = DateTime.Today }; serie.Save();
                task = new DeviceTask { Name = "T" + tag, Status = 1, LaunchDate = DateTime.Now }; task.Save();
                new DeviceTaskMethodic { IdTask = task.Id, IdMethodic = 1, IdSerie = serie.Id }.Save();
                new CodingHorror(provider, "SET FOREIGN_KEY_CHECKS = 1").Execute();
            }
            var p = new ItemsProvider<DeviceTask> { SearchExpression = o => o.Status != 0 && o.Status != 3 && o.IsArchived == 0 && o.CreatedBy == "" };
            p.FilterData = new List<ControlLibrary.DataGridExtensions.DataGridFilters.Filters.BasicFilterValue> { new ControlLibrary.DataGridExtensions.DataGridFilters.Filters.DateTimeFilter.DateTimeFilterValue { PropertyName = "LaunchDate", MinValue = DateTime.Today.AddDays(-1), MaxValue = DateTime.Today } };
            p.OnQueryConstructed += q =>
            {
                q.InnerJoin(DatabaseInfo.cschema.DeviceTasksDef.Id, DatabaseInfo.cschema.DeviceTaskMethodicsDef.IdTask);
                q.And(DeviceTaskMethodicsTable.IdSerieColumn).IsEqualTo(serie.Id);
            };
            p.MinusItems.Add(-5);
            Assert.Equal(1, p.FetchCount());
            var rows = p.FetchRange(0, 20);
            Assert.Equal(task.Id, rows.Single().Id);
            Assert.Equal("T" + tag, rows.Single().Name);
            var Entity = serie;
            var subQuery = new Select(provider, DeviceTasksTable.IdColumn).From<DeviceTask>().Where(o => o.Status == 1);
            var query = new Select(provider).From<DeviceTaskMethodic>().Where(DeviceTaskMethodicsTable.IdTaskColumn).In(subQuery).And(DeviceTaskMethodicsTable.IdSerieColumn).IsEqualTo(Entity.Id);
            var tasks = query.ToList<DeviceTaskMethodic>();
            Assert.Equal(1, tasks.Count);
            var dtm = tasks[0];
            using (new SharedDbConnectionScope(provider))
            {
                new CodingHorror(provider, "SET FOREIGN_KEY_CHECKS = 0").Execute();
                new CalibrationTaskMethodic { IdDevice = 1, IdSerie = serie.Id, IdTaskMethodic = dtm.Id }.Save();
                new CodingHorror(provider, "SET FOREIGN_KEY_CHECKS = 1").Execute();
            }
            var distinctQuery = new Select(provider) { Distinct = true };
            distinctQuery.From<DeviceTaskMethodic>().InnerJoin(DataAccess.Entities.DatabaseInfo.cschema.DeviceTaskMethodicsDef.Id, DataAccess.Entities.DatabaseInfo.cschema.CalibrationTaskMethodicsDef.IdTaskMethodic)
            .Where(DeviceTaskMethodicsTable.IdColumnQualifiedName).In(new Select(provider , DeviceTaskMethodicsTable.IdColumnQualifiedName).From<DeviceTaskMethodic>().Where(DeviceTaskMethodicsTable.IdTaskColumn).In(new Select(provider, DeviceTasksTable.IdColumnQualifiedName).From<DeviceTask>().Where(o => o.Status == 1)).And(DeviceTaskMethodicsTable.IdSerieColumnQualifiedName).IsEqualTo(Entity.Id));
            var autoTasks = distinctQuery.ToList<DeviceTaskMethodic>();
            Assert.Equal(dtm.Id, autoTasks.Single().Id);
            Assert.Equal(1, autoTasks.Single().IdMethodic);
            Assert.Empty(tasks.Except(autoTasks));
        }
    }
}
