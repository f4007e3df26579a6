/*
 * Saves a device task, a methodic, a biomaterial, one sample with one order, and two results of
 * that order on the task, with statuses 1 and 0. It lists them through SampleTaskProvider,
 * filtered to today and the task. Exactly one sample with one order row must come back, and that
 * row must point at the status 1 result. The random tag keeps these rows apart from other data in
 * the shared database.
 */
using System;
using System.Linq;
using DataAccess.Entities;
using DataAccess.Providers;
using Xunit;

namespace Rotor.Tests
{
    [Collection("Database")]
    public class ResultsListTests
    {
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 12);

        public ResultsListTests(DatabaseFixture fixture)
        {
        }

        [Fact]
        public void AuthorizedResultsOfATaskAreListedBySampleTaskProvider()
        {
            var model = new DeviceModel { Name = "Model " + tag };
            model.Save();
            var task = new DeviceTask { Comment = tag, Status = 2, DeviceModel = model };
            task.Save();
            var methodic = new Methodic { Name = "Methodic " + tag, ShortName = tag, Status = 1 };
            methodic.Save();
            var biomaterial = new Biomaterial { Name = "Blood " + tag, Designation = "B" };
            biomaterial.Save();
            var sample = new Sample { Prefix = "R", Number = tag, Biomaterial = biomaterial };
            sample.Save();
            var order = new SampleOrder { Sample = sample, Methodic = methodic };
            order.Save();
            var authorized = new SampleResult { IdOrder = order.Id, IdTask = task.Id, ResultStatus = 1 };
            authorized.Save();
            new SampleResult { IdOrder = order.Id, IdTask = task.Id, ResultStatus = 0 }.Save();

            // As vmResultsList sets it in task grouping: results of today, of the selected task.
            var provider = new SampleTaskProvider { ResultsFrom = DateTime.Today, ResultsTo = DateTime.Today.AddDays(1), IdTask = task.Id };

            Assert.Equal(1, provider.FetchCount());
            var listed = provider.FetchRange(0, 10).Single();
            Assert.Equal(tag, listed.Number);
            var listedOrder = listed.SampleTaskOrders.Single();
            // The listed row must name the status 1 result, together with its order and task.
            Assert.Equal(new[] { authorized.Id, order.Id, task.Id }, new[] { listedOrder.IdResult, listedOrder.IdOrder, listedOrder.IdTask });
            Assert.Equal(tag, listedOrder.MethodicName);
        }
    }
}
