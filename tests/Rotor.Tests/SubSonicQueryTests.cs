using System.Collections.Generic;
using System.Linq;
using DataAccess.Entities;
using SubSonic.DataProviders;
using SubSonic.Query;
using SubSonic.Schema;
using Xunit;

namespace Rotor.Tests
{
    // SQL the query layer builds, checked without a database.
    public class SubSonicQueryTests
    {
        private static readonly IDataProvider NoDb = null;

        private static object[] Values(QueryCommand cmd)
        {
            return cmd.Parameters.Select(p => p.ParameterValue).ToArray();
        }

        [Fact]
        public void Lambda_values_become_parameters_and_null_becomes_IS_NULL()
        {
            long? patient = null;
            var number = "A_1";
            var cmd = new Select(NoDb).From<Sample>().Where(o => o.IdPatient == patient && o.Number.StartsWith(number) || o.Id > 5).GetCommand();

            Assert.Equal("SELECT `Samples`.* FROM `Samples` WHERE ((`Samples`.`IdPatient` IS NULL AND `Samples`.`Number` LIKE @p0) OR `Samples`.`Id` > @p1)", cmd.CommandSql);
            Assert.Equal(new object[] { "A\\_1%", 5L }, Values(cmd));
        }

        [Fact]
        public void List_Contains_gives_IN_read_when_the_query_runs_and_an_empty_list_matches_nothing()
        {
            var ids = new List<long> { 3, 4 };
            var query = new Select(NoDb).From<Sample>().Where(o => ids.Contains(o.Id));

            var cmd = query.GetCommand();
            Assert.EndsWith("WHERE `Samples`.`Id` IN (@p0, @p1)", cmd.CommandSql);
            Assert.Equal(new object[] { 3L, 4L }, Values(cmd));
            ids.Clear();
            Assert.EndsWith("WHERE 1 = 0", query.GetCommand().CommandSql);
        }

        [Fact]
        public void Fluent_calls_change_the_query_in_place_and_a_join_added_late_renders_before_WHERE()
        {
            var sub = new Select(NoDb, "IdSample").From<SampleOrder>().Where("IdMethodic").IsEqualTo(7L);
            var query = new Select(NoDb) { Distinct = true };
            query.From<Sample>().Where("Id").In(sub);
            query.And("Number").IsNotNull();
            query.InnerJoin(TableFactory.FromType(typeof(Sample), NoDb).GetColumn("Id"), TableFactory.FromType(typeof(SampleOrder), NoDb).GetColumn("IdSample"));
            query.AndExpression("IdPatient").IsEqualTo(null).Or("IdPatient").IsGreaterThan(2L).CloseExpression();

            var cmd = query.GetCommand();
            Assert.Equal("SELECT DISTINCT `Samples`.* FROM `Samples` INNER JOIN `SampleOrders` ON `Samples`.`Id` = `SampleOrders`.`IdSample` WHERE "
                + "`Samples`.`Id` IN (SELECT `SampleOrders`.`IdSample` FROM `SampleOrders` WHERE `SampleOrders`.`IdMethodic` = @p0) "
                + "AND `Samples`.`Number` IS NOT NULL AND (`Samples`.`IdPatient` IS NULL OR `Samples`.`IdPatient` > @p1)", cmd.CommandSql);
            Assert.Equal(new object[] { 7L, 2L }, Values(cmd));
            Assert.Equal("SELECT `SampleOrders`.`IdSample` FROM `SampleOrders` WHERE `SampleOrders`.`IdMethodic` = @p0", sub.GetCommand().CommandSql);
        }

        [Fact]
        public void Update_sets_from_a_lambda_and_delete_reads_its_own_table_through_a_derived_table()
        {
            var update = new Update<Methodic>(NoDb).Set(o => o.IdLastUsedSerie == null).Where(o => o.IdLastUsedSerie == 9L).GetCommand();
            Assert.Equal("UPDATE `Methodics` SET `IdLastUsedSerie` = @p0 WHERE `Methodics`.`IdLastUsedSerie` = @p1", update.CommandSql);
            Assert.Equal(new object[] { null, 9L }, Values(update));

            var delete = new Delete<Sample>(NoDb).Where("Id").NotIn(new Select(NoDb, "Id").From<Sample>().Where(o => o.IdPatient != null)).GetCommand();
            Assert.Equal("DELETE FROM `Samples` WHERE `Samples`.`Id` NOT IN (SELECT * FROM (SELECT `Samples`.`Id` FROM `Samples` WHERE `Samples`.`IdPatient` IS NOT NULL) AS `sq0`)", delete.CommandSql);
        }
    }
}
