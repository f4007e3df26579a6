// Stand-in for the SubSonic ORM: translation of predicate lambdas to MySQL conditions, every value as a parameter.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SubSonic.Linq.Structure
{
    /// <summary>
    /// Turns a one-parameter predicate lambda into a MySQL WHERE fragment. A Context holds the
    /// lambda's parameter, the table qualifier and the callback that binds a value and returns its
    /// placeholder. Condition walks the body recursively and hands comparisons to Compare and
    /// method calls to Call. A condition that does not mention the parameter is evaluated in
    /// memory, by reflection for constants and field or property chains and otherwise by compiling
    /// it, and becomes "1 = 1" or "1 = 0". Assignments reuses Context.Member to split an &amp;&amp;
    /// chain of column == value pairs, and ParameterFinder tells whether an expression reaches the
    /// row parameter.
    /// </summary>
    public static class SqlTranslator
    {
        // The condition of o => ... with columns qualified by tableQualifier; addParameter binds a value and names it.
        public static string Translate(LambdaExpression predicate, string tableQualifier, Func<object, string> addParameter)
        {
            return new Context(predicate.Parameters[0], tableQualifier, addParameter).Condition(predicate.Body);
        }

        // o => o.X == a && o.Y == b: the columns X, Y with the values a, b.
        public static List<KeyValuePair<string, object>> Assignments(LambdaExpression assignment)
        {
            var result = new List<KeyValuePair<string, object>>();
            var context = new Context(assignment.Parameters[0], null, null);
            Collect(context, assignment.Body, result);
            return result;
        }

        private static void Collect(Context context, Expression e, List<KeyValuePair<string, object>> result)
        {
            if (e.NodeType == ExpressionType.AndAlso)
            {
                var b = (BinaryExpression)e;
                Collect(context, b.Left, result);
                Collect(context, b.Right, result);
                return;
            }
            string column;
            if (e.NodeType == ExpressionType.Equal && context.Member(((BinaryExpression)e).Left, out column))
            {
                result.Add(new KeyValuePair<string, object>(column, Context.Evaluate(((BinaryExpression)e).Right)));
                return;
            }
            throw new NotSupportedException("Not an assignment o => o.Column == value: " + e);
        }

        private class Context
        {
            private readonly ParameterExpression parameter;
            private readonly string table;
            private readonly Func<object, string> add;

            public Context(ParameterExpression parameter, string table, Func<object, string> add)
            {
                this.parameter = parameter;
                this.table = table;
                this.add = add;
            }

            public string Condition(Expression e)
            {
                if (!Uses(e))
                    return true.Equals(Evaluate(e)) ? "1 = 1" : "1 = 0";
                string column;
                switch (e.NodeType)
                {
                    case ExpressionType.AndAlso:
                    case ExpressionType.And:
                        return "(" + Condition(((BinaryExpression)e).Left) + " AND " + Condition(((BinaryExpression)e).Right) + ")";
                    case ExpressionType.OrElse:
                    case ExpressionType.Or:
                        return "(" + Condition(((BinaryExpression)e).Left) + " OR " + Condition(((BinaryExpression)e).Right) + ")";
                    case ExpressionType.Not:
                        return "NOT (" + Condition(((UnaryExpression)e).Operand) + ")";
                    case ExpressionType.Convert:
                        return Condition(((UnaryExpression)e).Operand);
                    case ExpressionType.Equal:
                    case ExpressionType.NotEqual:
                    case ExpressionType.LessThan:
                    case ExpressionType.LessThanOrEqual:
                    case ExpressionType.GreaterThan:
                    case ExpressionType.GreaterThanOrEqual:
                        var b = (BinaryExpression)e;
                        return Compare(e.NodeType, b.Left, b.Right);
                    case ExpressionType.MemberAccess:
                        var m = (MemberExpression)e;
                        if (m.Member.Name == "HasValue" && Column(m.Expression, out column))
                            return column + " IS NOT NULL";
                        if (Column(e, out column))
                            return column + " = 1";
                        break;
                    case ExpressionType.Call:
                        return Call((MethodCallExpression)e);
                }
                throw new NotSupportedException("The condition cannot be translated to SQL: " + e);
            }

            private string Compare(ExpressionType op, Expression left, Expression right)
            {
                string lc, rc;
                var lcol = Column(left, out lc);
                var rcol = Column(right, out rc);
                if (lcol && rcol)
                    return lc + " " + Operator(op) + " " + rc;
                if (!lcol && rcol)
                    return Compare(Flip(op), right, left);
                if (!lcol)
                {
                    // A translated condition compared with true/false, e.g. o.Name.Contains(x) == false.
                    if (left.Type == typeof(bool) && !Uses(right) && (op == ExpressionType.Equal || op == ExpressionType.NotEqual))
                        return true.Equals(Evaluate(right)) == (op == ExpressionType.Equal) ? Condition(left) : "NOT (" + Condition(left) + ")";
                    if (right.Type == typeof(bool) && !Uses(left) && Uses(right))
                        return Compare(Flip(op), right, left);
                    throw new NotSupportedException("The comparison cannot be translated to SQL: " + left + " " + op + " " + right);
                }
                var value = Evaluate(right);
                if (value == null)
                {
                    if (op == ExpressionType.Equal)
                        return lc + " IS NULL";
                    if (op == ExpressionType.NotEqual)
                        return lc + " IS NOT NULL";
                    return "1 = 0";
                }
                return lc + " " + Operator(op) + " " + add(value);
            }

            private string Call(MethodCallExpression call)
            {
                var method = call.Method;
                var args = call.Arguments;
                string column;
                if (method.DeclaringType == typeof(string))
                {
                    if ((method.Name == "Contains" || method.Name == "StartsWith" || method.Name == "EndsWith") && args.Count == 1
                        && Column(call.Object, out column) && !Uses(args[0]))
                    {
                        var text = Escape(Convert.ToString(Evaluate(args[0])));
                        var pattern = method.Name == "StartsWith" ? text + "%" : method.Name == "EndsWith" ? "%" + text : "%" + text + "%";
                        return column + " LIKE " + add(pattern);
                    }
                    if (method.Name == "IsNullOrEmpty" && args.Count == 1 && Column(args[0], out column))
                        return "(" + column + " IS NULL OR " + column + " = '')";
                    if (method.Name == "Equals" && method.IsStatic && args.Count >= 2)
                        return Compare(ExpressionType.Equal, args[0], args[1]);
                }
                if (method.Name == "Equals" && !method.IsStatic && args.Count == 1)
                    return Compare(ExpressionType.Equal, call.Object, args[0]);
                if (method.Name == "Contains")
                {
                    Expression source = null, item = null;
                    if (method.IsStatic && args.Count == 2)
                    {
                        source = args[0];
                        item = args[1];
                    }
                    else if (!method.IsStatic && args.Count == 1)
                    {
                        source = call.Object;
                        item = args[0];
                    }
                    if (source != null && !Uses(source) && Column(item, out column))
                    {
                        var values = Evaluate(source) as IEnumerable;
                        var names = values == null ? new List<string>() : values.Cast<object>().Select(add).ToList();
                        return names.Count == 0 ? "1 = 0" : column + " IN (" + string.Join(", ", names) + ")";
                    }
                }
                throw new NotSupportedException("The call cannot be translated to SQL: " + call);
            }

            // A column of the lambda's row: o.X, (cast)o.X, o.X.Value.
            public bool Column(Expression e, out string column)
            {
                string name;
                if (Member(e, out name))
                {
                    column = table == null ? "`" + name + "`" : table + ".`" + name + "`";
                    return true;
                }
                column = null;
                return false;
            }

            public bool Member(Expression e, out string name)
            {
                name = null;
                e = Strip(e);
                var m = e as MemberExpression;
                if (m == null)
                    return false;
                if (m.Member.Name == "Value" && m.Expression != null && Nullable.GetUnderlyingType(m.Expression.Type) != null)
                    return Member(m.Expression, out name);
                if (m.Expression == null || Strip(m.Expression) != parameter)
                    return false;
                name = m.Member.Name;
                return true;
            }

            private static Expression Strip(Expression e)
            {
                while (e != null && (e.NodeType == ExpressionType.Convert || e.NodeType == ExpressionType.ConvertChecked || e.NodeType == ExpressionType.TypeAs))
                    e = ((UnaryExpression)e).Operand;
                return e;
            }

            private bool Uses(Expression e)
            {
                var finder = new ParameterFinder(parameter);
                finder.Visit(e);
                return finder.Found;
            }

            public static object Evaluate(Expression e)
            {
                var c = e as ConstantExpression;
                if (c != null)
                    return c.Value;
                var m = e as MemberExpression;
                if (m != null)
                {
                    var owner = m.Expression == null ? null : Evaluate(m.Expression);
                    var field = m.Member as FieldInfo;
                    if (field != null)
                        return field.GetValue(owner);
                    var property = m.Member as PropertyInfo;
                    if (property != null && (owner != null || m.Expression == null))
                        return property.GetValue(owner, null);
                }
                return Expression.Lambda(e).Compile().DynamicInvoke();
            }

            private static string Escape(string text)
            {
                return text.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
            }

            private static string Operator(ExpressionType op)
            {
                switch (op)
                {
                    case ExpressionType.Equal: return "=";
                    case ExpressionType.NotEqual: return "<>";
                    case ExpressionType.LessThan: return "<";
                    case ExpressionType.LessThanOrEqual: return "<=";
                    case ExpressionType.GreaterThan: return ">";
                    default: return ">=";
                }
            }

            private static ExpressionType Flip(ExpressionType op)
            {
                switch (op)
                {
                    case ExpressionType.LessThan: return ExpressionType.GreaterThan;
                    case ExpressionType.LessThanOrEqual: return ExpressionType.GreaterThanOrEqual;
                    case ExpressionType.GreaterThan: return ExpressionType.LessThan;
                    case ExpressionType.GreaterThanOrEqual: return ExpressionType.LessThanOrEqual;
                    default: return op;
                }
            }
        }

        private class ParameterFinder : ExpressionVisitor
        {
            private readonly ParameterExpression parameter;
            public bool Found;

            public ParameterFinder(ParameterExpression parameter)
            {
                this.parameter = parameter;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                if (node == parameter)
                    Found = true;
                return node;
            }
        }
    }
}
