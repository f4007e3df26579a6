using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using ControlLibrary.DataGridExtensions.DataGridFilters.Filters;
using ControlLibrary.DataGridExtensions.DataGridFilters.Filters.DateTimeFilter;
using DataAccess.Entities;
using DataAccess.Enums;
using SubSonic.Query;
using SubSonic.Schema;
using Utilities.DataVirtualization;

namespace DataAccess.Providers
{
    /// <summary>
    /// Pages the rows of one table for a virtualizing list: SearchExpression, then the filters of the
    /// grid (FilterData), then the hidden ids (MinusItems); OnQueryConstructed may add joins and conditions.
    /// </summary>
    public class ItemsProvider<T> : IItemsProvider<T> where T : class, new()
    {
        public ItemsProvider()
        {
            MinusItems = new List<long>();
            SortDirection = ListSortDirection.Ascending;
            UntypedSortField = "Id";
        }

        public Expression<Func<T, bool>> SearchExpression { get; set; }

        /// <summary>The column filters of the grid, read each time the rows are fetched.</summary>
        public List<BasicFilterValue> FilterData { get; set; }

        /// <summary>Ids left out of the list (rows being deleted).</summary>
        public List<long> MinusItems { get; private set; }

        public ListSortDirection SortDirection { get; set; }

        /// <summary>The column the rows are sorted by.</summary>
        public string UntypedSortField { get; set; }

        public event Action<SqlQuery> OnQueryConstructed;

        protected ITable Table
        {
            get { return TableFactory.FromType(typeof(T), ROTOR_DB_dboDB.dbo); }
        }

        protected virtual SqlQuery BuildQuery()
        {
            var query = new Select(ROTOR_DB_dboDB.dbo).From<T>();
            if (SearchExpression != null)
            {
                query.Where(SearchExpression);
            }
            AddFilters(query);
            if (MinusItems.Count > 0)
            {
                query.And(Table.PrimaryKey.QualifiedName).NotIn(MinusItems.ToList());
            }
            if (OnQueryConstructed != null)
            {
                OnQueryConstructed(query);
            }
            return query;
        }

        private void AddFilters(SqlQuery query)
        {
            if (FilterData == null)
            {
                return;
            }
            foreach (var range in FilterData.OfType<DateTimeFilterValue>())
            {
                var column = Table.GetColumn(range.PropertyName);
                if (column == null)
                {
                    continue;
                }
                if (range.MinValue != null)
                {
                    query.And(column.QualifiedName).IsGreaterThanOrEqualTo(range.MinValue.Value);
                }
                if (range.MaxValue != null)
                {
                    // The whole day of MaxValue is included.
                    query.And(column.QualifiedName).IsLessThan(range.MaxValue.Value.Date.AddDays(1));
                }
            }
        }

        /// <summary>The filtered and sorted query without paging.</summary>
        protected SqlQuery SortedQuery()
        {
            var query = BuildQuery();
            // Bare: a query qualifies it with its own table, also where the order is reused (the samples report).
            var name = UntypedSortField;
            if (SortDirection == ListSortDirection.Ascending)
            {
                query.OrderAsc(name);
            }
            else
            {
                query.OrderDesc(name);
            }
            return query;
        }

        public int FetchCount()
        {
            return BuildQuery().GetRecordCount();
        }

        public IList<T> FetchRange(int startIndex, int count)
        {
            if (count <= 0)
            {
                return new List<T>();
            }
            var query = SortedQuery();
            if (startIndex % count == 0)
            {
                return query.Paged(startIndex / count + 1, count).ExecuteTypedList<T>();
            }
            return query.Paged(1, startIndex + count).ExecuteTypedList<T>().Skip(startIndex).ToList();
        }
    }

    public class ReagentSeriesProvider : ItemsProvider<ReagentSerie>
    {
    }

    /// <summary>The samples with patient and biomaterial names; a sample joined to several orders is listed once.</summary>
    public class SamplePatientItemsProvider : ItemsProvider<Sample_Patient>
    {
        public SamplePatientItemsProvider()
        {
            // A column the report view of the samples has too: the report reuses this order.
            UntypedSortField = "CreatedOn";
        }

        protected override SqlQuery BuildQuery()
        {
            var query = base.BuildQuery();
            query.Distinct = true;
            return query;
        }

        /// <summary>The current filtered and sorted query, without paging.</summary>
        public SqlQuery GetQuery()
        {
            return SortedQuery();
        }
    }

    /// <summary>The orders of a sample as SampleMethodic rows (SearchExpression on IdSample).</summary>
    public class SampleMethodicsProvider : IItemsProvider<SampleMethodic>
    {
        public Expression<Func<SampleMethodic, bool>> SearchExpression { get; set; }

        public IList<SampleMethodic> FetchAll()
        {
            var query = new Select(ROTOR_DB_dboDB.dbo).From<SampleMethodic>();
            if (SearchExpression != null)
            {
                query.Where(SearchExpression);
            }
            query.OrderAsc(SampleOrdersTable.IdColumn);
            var methodics = new Dictionary<long, Methodic>();
            var result = new List<SampleMethodic>();
            foreach (var order in query.ExecuteTypedList<SampleOrder>())
            {
                Methodic methodic;
                if (!methodics.TryGetValue(order.IdMethodic, out methodic))
                {
                    methodics[order.IdMethodic] = methodic = order.Methodic;
                }
                result.Add(new SampleMethodic
                {
                    Id = order.Id,
                    IdSample = order.IdSample,
                    SampleId = order.IdSample,
                    MethodicId = order.IdMethodic,
                    IdTaskMethodic = order.IdTaskMethodic ?? -1,
                    OrderStatus = (OrderStatus)order.Status,
                    Code = methodic == null ? null : methodic.Code,
                    ShortName = methodic == null ? null : methodic.ShortName,
                    MethodicStatus = methodic == null ? MethodicStatus.NotActive : (MethodicStatus)methodic.Status
                });
            }
            return result;
        }

        public int FetchCount()
        {
            return FetchAll().Count;
        }

        public IList<SampleMethodic> FetchRange(int startIndex, int count)
        {
            return FetchAll().Skip(startIndex).Take(count).ToList();
        }
    }
}
