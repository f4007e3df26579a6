// Stand-in for the SubSonic ORM: the fluent query API (select, update, delete, raw SQL) rendered to parameterized MySQL.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using SubSonic.DataProviders;
using SubSonic.Extensions;
using SubSonic.Linq.Structure;
using SubSonic.Schema;

namespace SubSonic.Query
{
    public class QueryParameter
    {
        public string ParameterName { get; set; }
        public object ParameterValue { get; set; }
    }

    public class QueryCommand
    {
        public QueryCommand(string sql, IDataProvider provider)
        {
            CommandSql = sql;
            Provider = provider;
            Parameters = new List<QueryParameter>();
        }

        public string CommandSql { get; set; }
        public IDataProvider Provider { get; private set; }
        public List<QueryParameter> Parameters { get; private set; }

        public void AddParameter(string name, object value)
        {
            Parameters.Add(new QueryParameter { ParameterName = name, ParameterValue = value });
        }
    }

    internal enum QueryKind
    {
        Select,
        Update,
        Delete
    }

    // Collects the parameters while a statement is rendered; nested queries share it, so names stay unique.
    internal class SqlBuilder
    {
        public readonly List<QueryParameter> Parameters = new List<QueryParameter>();
        public int Derived;

        public string Add(object value)
        {
            var name = "@p" + Parameters.Count;
            Parameters.Add(new QueryParameter { ParameterName = name, ParameterValue = value });
            return name;
        }
    }

    internal class WherePart
    {
        public string Conjunction;
        public bool Open;
        public int Close;
        public Func<SqlBuilder, QueryState, string> Render;
    }

    // The state of one query; the typed views of a query (From<T>) share it, so every fluent call changes the same query.
    internal class QueryState
    {
        public QueryKind Kind;
        public IDataProvider Provider;
        public List<string> Columns = new List<string>();
        public bool Distinct;
        public ITable FromTable;
        public readonly List<string> Joins = new List<string>();
        public readonly List<WherePart> Wheres = new List<WherePart>();
        public readonly List<string> OrderBys = new List<string>();
        public readonly List<KeyValuePair<string, object>> Sets = new List<KeyValuePair<string, object>>();
        public int CurrentPage;
        public int PageSize;

        public ITable TableOf(Type type)
        {
            return TableFactory.FromType(type, Provider);
        }

        // A bare column name of the FROM table is qualified with it (joins would make it ambiguous); other text stays as given.
        public string Column(string column)
        {
            if (FromTable != null && IsIdentifier(column) && FromTable.GetColumn(column) != null)
                return FromTable.QualifiedName + ".`" + column + "`";
            return column;
        }

        public static bool IsIdentifier(string text)
        {
            return !string.IsNullOrEmpty(text) && text.All(c => char.IsLetterOrDigit(c) || c == '_');
        }

        private string OrderBy(string entry)
        {
            var parts = entry.Split(' ');
            if (parts.Length == 2 && IsIdentifier(parts[0]))
                return Column(parts[0]) + " " + parts[1];
            return entry;
        }

        public string Render(SqlBuilder b, bool paged = true)
        {
            if (FromTable == null)
                throw new InvalidOperationException("The query has no table: call From<T>() first.");
            var sql = new StringBuilder();
            switch (Kind)
            {
                case QueryKind.Select:
                    sql.Append("SELECT ");
                    if (Distinct)
                        sql.Append("DISTINCT ");
                    sql.Append(Columns.Count == 0 ? FromTable.QualifiedName + ".*" : string.Join(", ", Columns.Select(Column)));
                    sql.Append(" FROM ").Append(FromTable.QualifiedName);
                    foreach (var j in Joins)
                        sql.Append(j);
                    break;
                case QueryKind.Update:
                    if (Sets.Count == 0)
                        throw new InvalidOperationException("The update sets no column.");
                    sql.Append("UPDATE ").Append(FromTable.QualifiedName).Append(" SET ");
                    sql.Append(string.Join(", ", Sets.Select(s => (IsIdentifier(s.Key) ? "`" + s.Key + "`" : s.Key) + " = " + b.Add(s.Value))));
                    break;
                case QueryKind.Delete:
                    sql.Append("DELETE FROM ").Append(FromTable.QualifiedName);
                    break;
            }
            if (Wheres.Count > 0)
            {
                sql.Append(" WHERE ");
                for (int i = 0; i < Wheres.Count; i++)
                {
                    var w = Wheres[i];
                    if (i > 0)
                        sql.Append(' ').Append(w.Conjunction).Append(' ');
                    if (w.Open)
                        sql.Append('(');
                    sql.Append(w.Render(b, this));
                    sql.Append(')', w.Close);
                }
                var open = Wheres.Count(w => w.Open) - Wheres.Sum(w => w.Close);
                if (open > 0)
                    sql.Append(')', open);
            }
            if (Kind == QueryKind.Select && paged)
            {
                if (OrderBys.Count > 0)
                    sql.Append(" ORDER BY ").Append(string.Join(", ", OrderBys.Select(OrderBy)));
                if (PageSize > 0)
                    sql.Append(" LIMIT ").Append(Math.Max(0, CurrentPage - 1) * PageSize).Append(", ").Append(PageSize);
            }
            return sql.ToString();
        }

        public string RenderSubquery(SqlBuilder b, QueryState outer)
        {
            var sql = Render(b);
            // MySQL refuses a subquery on the table being changed, and LIMIT inside IN: a derived table avoids both.
            if (outer.Kind != QueryKind.Select || PageSize > 0)
                return "SELECT * FROM (" + sql + ") AS `sq" + (b.Derived++) + "`";
            return sql;
        }
    }

    public class SqlQuery
    {
        internal readonly QueryState State;

        internal SqlQuery(QueryState state)
        {
            State = state;
        }

        internal SqlQuery(IDataProvider provider, QueryKind kind)
            : this(new QueryState { Provider = provider, Kind = kind })
        {
        }

        public IDataProvider Provider
        {
            get { return State.Provider; }
        }

        public bool Distinct
        {
            get { return State.Distinct; }
            set { State.Distinct = value; }
        }

        public string[] SelectColumnList
        {
            get { return State.Columns.ToArray(); }
            set { State.Columns = value == null ? new List<string>() : value.ToList(); }
        }

        public List<string> OrderBys
        {
            get { return State.OrderBys; }
        }

        public SqlQuery<T> From<T>()
        {
            State.FromTable = State.TableOf(typeof(T));
            return new SqlQuery<T>(State);
        }

        public SqlQuery InnerJoin(IColumn fromColumn, IColumn toColumn)
        {
            return AddJoin(" INNER JOIN " + toColumn.Table.QualifiedName + " ON " + fromColumn.QualifiedName + " = " + toColumn.QualifiedName);
        }

        public SqlQuery InnerJoin<TJoin>(string fromColumn, string toColumn)
        {
            var join = State.TableOf(typeof(TJoin));
            var from = QueryState.IsIdentifier(fromColumn) ? State.FromTable.QualifiedName + ".`" + fromColumn + "`" : fromColumn;
            var to = QueryState.IsIdentifier(toColumn) ? join.QualifiedName + ".`" + toColumn + "`" : toColumn;
            return AddJoin(" INNER JOIN " + join.QualifiedName + " ON " + from + " = " + to);
        }

        private SqlQuery AddJoin(string join)
        {
            if (!State.Joins.Contains(join))
                State.Joins.Add(join);
            return this;
        }

        public Constraint Where(string column)
        {
            return new Constraint(this, "AND", false, column);
        }

        public Constraint Where(IColumn column)
        {
            return new Constraint(this, "AND", false, column.QualifiedName);
        }

        public Constraint And(string column)
        {
            return new Constraint(this, "AND", false, column);
        }

        public Constraint And(IColumn column)
        {
            return new Constraint(this, "AND", false, column.QualifiedName);
        }

        public Constraint Or(IColumn column)
        {
            return new Constraint(this, "OR", false, column.QualifiedName);
        }

        // "AND (" ... closed by CloseExpression().
        public Constraint AndExpression(IColumn column)
        {
            return new Constraint(this, "AND", true, column.QualifiedName);
        }

        public SqlQuery CloseExpression()
        {
            if (State.Wheres.Count > 0)
                State.Wheres[State.Wheres.Count - 1].Close++;
            return this;
        }

        // The lambda is translated when the query runs, so captured values are read then.
        public SqlQuery Where<T>(Expression<Func<T, bool>> expression)
        {
            AddExpression(expression, typeof(T));
            return this;
        }

        internal void AddExpression(LambdaExpression expression, Type type)
        {
            State.Wheres.Add(new WherePart
            {
                Conjunction = "AND",
                Render = (b, s) => SqlTranslator.Translate(expression, s.TableOf(type).QualifiedName, b.Add)
            });
        }

        internal SqlQuery AddConstraint(string conjunction, bool open, Func<SqlBuilder, QueryState, string> render)
        {
            State.Wheres.Add(new WherePart { Conjunction = conjunction, Open = open, Render = render });
            return this;
        }

        public SqlQuery OrderAsc(params string[] columns)
        {
            State.OrderBys.AddRange(columns.Select(c => c + " ASC"));
            return this;
        }

        public SqlQuery OrderDesc(params string[] columns)
        {
            State.OrderBys.AddRange(columns.Select(c => c + " DESC"));
            return this;
        }

        // Page numbers start at 1.
        public SqlQuery Paged(int currentPage, int pageSize)
        {
            State.CurrentPage = currentPage;
            State.PageSize = pageSize;
            return this;
        }

        public QueryCommand GetCommand()
        {
            var b = new SqlBuilder();
            var cmd = new QueryCommand(State.Render(b), State.Provider);
            cmd.Parameters.AddRange(b.Parameters);
            return cmd;
        }

        public override string ToString()
        {
            return GetCommand().CommandSql;
        }

        public int Execute()
        {
            return State.Provider.ExecuteQuery(GetCommand());
        }

        // The rows are read at once and the connection given back, so a reader the caller never closes holds none.
        public IDataReader ExecuteReader()
        {
            var table = new DataTable();
            using (var reader = State.Provider.ExecuteReader(GetCommand()))
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    var name = reader.GetName(i);
                    // Repeated names, as a join can give, are renamed here: two columns both named
                    // id come back as id and id_, while SubSonic's live reader reports both as id.
                    // GetOrdinal("id") finds the first in both cases.
                    while (table.Columns.Contains(name))
                        name += "_";
                    table.Columns.Add(name, reader.GetFieldType(i));
                }
                var values = new object[reader.FieldCount];
                while (reader.Read())
                {
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
            }
            // SubSonic returns the provider's open reader, so rows stream from the server while it
            // is read; here every row is already in memory before the first Read.
            return table.CreateDataReader();
        }

        public object ExecuteScalar()
        {
            return State.Provider.ExecuteScalar(GetCommand());
        }

        public List<T> ExecuteTypedList<T>()
        {
            using (var reader = State.Provider.ExecuteReader(GetCommand()))
                return RowMapper.Load<T>(reader);
        }

        public List<T> ToList<T>()
        {
            return ExecuteTypedList<T>();
        }

        // Rows the query gives without its order and paging.
        public int GetRecordCount()
        {
            var b = new SqlBuilder();
            var cmd = new QueryCommand("SELECT COUNT(*) FROM (" + State.Render(b, false) + ") AS `cnt`", State.Provider);
            cmd.Parameters.AddRange(b.Parameters);
            return Convert.ToInt32(State.Provider.ExecuteScalar(cmd));
        }
    }

    public class SqlQuery<T> : SqlQuery
    {
        internal SqlQuery(QueryState state)
            : base(state)
        {
        }

        internal SqlQuery(IDataProvider provider, QueryKind kind)
            : base(provider, kind)
        {
            State.FromTable = State.TableOf(typeof(T));
        }

        public SqlQuery<T> Where(Expression<Func<T, bool>> expression)
        {
            AddExpression(expression, typeof(T));
            return this;
        }
    }

    public class Select : SqlQuery
    {
        public Select(IDataProvider provider)
            : base(provider, QueryKind.Select)
        {
        }

        // Columns are emitted as given (they may hold DISTINCT, aliases, qualified names).
        public Select(IDataProvider provider, params string[] columns)
            : base(provider, QueryKind.Select)
        {
            SelectColumnList = columns;
        }
    }

    public class Update<T> : SqlQuery<T>
    {
        public Update(IDataProvider provider)
            : base(provider, QueryKind.Update)
        {
        }

        // o => o.X == value (&& o.Y == value ...): SET X = value, ...
        public Update<T> Set(Expression<Func<T, bool>> assignment)
        {
            foreach (var pair in SqlTranslator.Assignments(assignment))
                State.Sets.Add(pair);
            return this;
        }

        public Setting<T> Set(string column)
        {
            return new Setting<T>(this, column);
        }
    }

    public class Setting<T>
    {
        private readonly Update<T> update;
        private readonly string column;

        internal Setting(Update<T> update, string column)
        {
            this.update = update;
            this.column = column;
        }

        public Update<T> EqualTo(object value)
        {
            update.State.Sets.Add(new KeyValuePair<string, object>(column, value));
            return update;
        }
    }

    public class Delete<T> : SqlQuery<T>
    {
        public Delete(IDataProvider provider)
            : base(provider, QueryKind.Delete)
        {
        }
    }

    // One condition on a column; each method adds it to the query and returns that query.
    public class Constraint
    {
        private readonly SqlQuery query;
        private readonly string conjunction;
        private readonly bool open;
        private readonly string column;

        internal Constraint(SqlQuery query, string conjunction, bool open, string column)
        {
            this.query = query;
            this.conjunction = conjunction;
            this.open = open;
            this.column = column;
        }

        private SqlQuery Add(Func<SqlBuilder, QueryState, string, string> render)
        {
            return query.AddConstraint(conjunction, open, (b, s) => render(b, s, s.Column(column)));
        }

        private SqlQuery Compare(string op, object value)
        {
            return Add((b, s, c) => c + " " + op + " " + b.Add(value));
        }

        public SqlQuery IsEqualTo(object value)
        {
            return Add((b, s, c) => value == null ? c + " IS NULL" : c + " = " + b.Add(value));
        }

        public SqlQuery IsGreaterThan(object value)
        {
            return Compare(">", value);
        }

        public SqlQuery IsGreaterThanOrEqualTo(object value)
        {
            return Compare(">=", value);
        }

        public SqlQuery IsLessThan(object value)
        {
            return Compare("<", value);
        }

        public SqlQuery IsLessThanOrEqualTo(object value)
        {
            return Compare("<=", value);
        }

        public SqlQuery IsBetweenAnd(object from, object to)
        {
            return Add((b, s, c) => c + " BETWEEN " + b.Add(from) + " AND " + b.Add(to));
        }

        public SqlQuery IsNull()
        {
            return Add((b, s, c) => c + " IS NULL");
        }

        public SqlQuery IsNotNull()
        {
            return Add((b, s, c) => c + " IS NOT NULL");
        }

        // An empty list matches nothing (IN) or everything (NOT IN).
        public SqlQuery In(IEnumerable values)
        {
            return Add((b, s, c) => List(b, c, "IN", values, "1 = 0"));
        }

        public SqlQuery NotIn(IEnumerable values)
        {
            return Add((b, s, c) => List(b, c, "NOT IN", values, "1 = 1"));
        }

        public SqlQuery In(SqlQuery subquery)
        {
            return Add((b, s, c) => c + " IN (" + subquery.State.RenderSubquery(b, s) + ")");
        }

        public SqlQuery NotIn(SqlQuery subquery)
        {
            return Add((b, s, c) => c + " NOT IN (" + subquery.State.RenderSubquery(b, s) + ")");
        }

        private static string List(SqlBuilder b, string column, string op, IEnumerable values, string empty)
        {
            var names = values.Cast<object>().Select(b.Add).ToList();
            return names.Count == 0 ? empty : column + " " + op + " (" + string.Join(", ", names) + ")";
        }
    }

    // Raw SQL whose values are bound to @1 ... @n in order.
    public class CodingHorror
    {
        private readonly QueryCommand command;

        public CodingHorror(IDataProvider provider, string sql, params object[] values)
        {
            command = new QueryCommand(sql, provider);
            if (values != null)
                for (int i = 0; i < values.Length; i++)
                    command.AddParameter("@" + (i + 1), values[i]);
        }

        public int Execute()
        {
            return command.Provider.ExecuteQuery(command);
        }

        public List<T> ExecuteTypedList<T>()
        {
            using (var reader = command.Provider.ExecuteReader(command))
                return RowMapper.Load<T>(reader);
        }
    }
}
