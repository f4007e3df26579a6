using System;
using System.Collections.Generic;
using System.Linq;
using ControlLibrary.DataGridExtensions.DataGridFilters.Filters;
using ControlLibrary.DataGridExtensions.DataGridFilters.Filters.DateTimeFilter;
using DataAccess.Entities;
using DataAccess.Providers;
using SubSonic.Query;
using Xunit;

namespace Rotor.Tests
{
    [Collection("Database")]
    public class FilterValuesTests
    {
        // The date filter of a list column (as the grid hands it to the items provider) keeps the rows from
        // MinValue on through the whole day of MaxValue; a bound left empty is open.
        [Fact]
        public void DateFilterKeepsTheRowsOfTheChosenDays()
        {
            var prefix = "F" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var day = new DateTime(2021, 3, 10);
            foreach (var created in new[] { day.AddMinutes(-1), day, day.AddDays(2).AddHours(23), day.AddDays(3) })
            {
                new Sample { Prefix = prefix, Number = "1", CreatedOn = created, SamplingDate = created }.Save();
            }
            var provider = new ItemsProvider<Sample> { SearchExpression = o => o.Prefix == prefix };

            provider.FilterData = new List<BasicFilterValue>
            {
                new DateTimeFilterValue { PropertyName = "CreatedOn", MinValue = day, MaxValue = day.AddDays(2) }
            };
            Assert.Equal(2, provider.FetchCount());

            provider.FilterData = new List<BasicFilterValue> { new DateTimeFilterValue { PropertyName = "CreatedOn", MaxValue = day } };
            Assert.Equal(2, provider.FetchCount());
            Assert.Equal(new[] { day.AddMinutes(-1), day }, provider.FetchRange(0, 10).Select(s => s.CreatedOn));
        }

        // The samples report (vmSamplesReport) reads ReportBySample for the ids of the list's query and takes over
        // its order, so that order must fit a query on the report view too.
        [Fact]
        public void SamplesReportTakesTheOrderOfTheSamplesList()
        {
            var prefix = "R" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var biomaterial = new Biomaterial { Name = prefix, Designation = "B" };
            biomaterial.Save();
            var methodic = new Methodic { Name = prefix, ShortName = prefix, Code = prefix, Status = 1 };
            methodic.Save();
            foreach (var number in new[] { "1", "2" })
            {
                var sample = new Sample { Prefix = prefix, Number = number, Biomaterial = biomaterial, SamplingDate = DateTime.Today, CreatedOn = DateTime.Today.AddDays(-int.Parse(number)) };
                sample.Save();
                new SampleOrder { Sample = sample, Methodic = methodic }.Save();
            }
            var sampleQuery = new SamplePatientItemsProvider { SearchExpression = o => o.Prefix == prefix }.GetQuery();
            sampleQuery.SelectColumnList = new[] { Sample_PatientTable.IdColumnQualifiedName };
            var q = new Select(new ROTOR_DB_dboDB().DataProvider).From<ReportBySample>()
                .Where(ReportBySamplesTable.sidColumnQualifiedName).In(sampleQuery);
            q.OrderBys.AddRange(sampleQuery.OrderBys);

            Assert.Equal(new[] { "2", "1" }, q.ExecuteTypedList<ReportBySample>().Select(o => o.Number));
        }
    }
}
