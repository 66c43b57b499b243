// Stand-in for SubSonic (NuGet serves none): fluent SELECT builder (Select/From/Join/Where/And) run through Npgsql.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace SubSonic
{
    public enum Comparison { Equals, NotEquals, Like, NotLike, GreaterThan, GreaterOrEquals, LessThan, LessOrEquals, In, NotIn, Is, IsNot }

    public class SqlQuery
    {
        class Condition
        {
            public string Conjunction, Name;
            public TableSchema.TableColumn Column;
            public Comparison Comparison;
            public object Value;
        }

        static readonly Regex identifier = new Regex(@"^[A-Za-z_][A-Za-z0-9_]*$");
        static readonly Regex distinct = new Regex(@"^\s*DISTINCT\s+(.+)$", RegexOptions.IgnoreCase);

        string provider;
        readonly List<string> columns = new List<string>();
        TableSchema.Table fromTable;
        string fromName;
        readonly List<(string Kind, TableSchema.TableColumn From, TableSchema.TableColumn To)> joins =
            new List<(string, TableSchema.TableColumn, TableSchema.TableColumn)>();
        readonly List<Condition> conditions = new List<Condition>();

        public SqlQuery() { }

        internal SqlQuery(string providerName, IEnumerable<string> selectColumns)
        {
            provider = providerName;
            if (selectColumns != null) columns.AddRange(selectColumns.Where(c => !string.IsNullOrWhiteSpace(c)));
        }

        internal string Provider => provider ?? fromTable?.Provider
            ?? throw new InvalidOperationException("SubSonic: the query has no provider (use a Select made by DB.Select or From(a TableSchema.Table)).");

        public SqlQuery From(TableSchema.Table table)
        {
            fromTable = table ?? throw new ArgumentNullException(nameof(table));
            fromName = table.TableName;
            return this;
        }

        public SqlQuery From(string tableName)
        {
            fromName = tableName;
            fromTable = TableSchema.Find(provider, tableName);
            return this;
        }

        public Constraint Where(string columnName) => new Constraint(this, "AND", columnName, null);
        public Constraint Where(TableSchema.TableColumn column) => new Constraint(this, "AND", null, column);
        public Constraint And(string columnName) => new Constraint(this, "AND", columnName, null);
        public Constraint And(TableSchema.TableColumn column) => new Constraint(this, "AND", null, column);

        public SqlQuery InnerJoin(TableSchema.TableColumn fromColumn, TableSchema.TableColumn toColumn)
        {
            joins.Add(("INNER JOIN", fromColumn, toColumn));
            return this;
        }

        public SqlQuery LeftOuterJoin(TableSchema.TableColumn fromColumn, TableSchema.TableColumn toColumn)
        {
            joins.Add(("LEFT OUTER JOIN", fromColumn, toColumn));
            return this;
        }

        internal SqlQuery AddCondition(string conjunction, string name, TableSchema.TableColumn column, Comparison comparison, object value)
        {
            conditions.Add(new Condition { Conjunction = conjunction, Name = name, Column = column, Comparison = comparison, Value = value });
            return this;
        }

        IEnumerable<TableSchema.Table> Tables =>
            new[] { fromTable }.Concat(joins.Select(j => j.From.Table)).Where(t => t != null);

        // A bare column name is qualified with the first table (FROM, then joins) that declares it; other text is kept as written.
        (string Sql, TableSchema.TableColumn Column) Resolve(string name)
        {
            name = name.Trim();
            if (identifier.IsMatch(name))
            {
                foreach (var table in Tables)
                {
                    var column = table.GetColumn(name);
                    if (column != null) return (column.QualifiedName, column);
                }
                return (name, null);
            }
            var parts = name.Split('.');
            if (parts.Length == 2 && identifier.IsMatch(parts[0]) && identifier.IsMatch(parts[1]))
            {
                var table = Tables.FirstOrDefault(t => string.Equals(t.TableName, parts[0], StringComparison.OrdinalIgnoreCase))
                    ?? TableSchema.Find(provider ?? fromTable?.Provider, parts[0]);
                return (name, table?.GetColumn(parts[1]));
            }
            return (name, null);
        }

        // parameters == null: values are written as quoted literals (BuildSqlStatement); otherwise they become @pN parameters.
        string BuildSql(List<NpgsqlParameter> parameters)
        {
            if (string.IsNullOrEmpty(fromName)) throw new InvalidOperationException("SubSonic: the query has no From(...).");
            // The text is PostgreSQL (IS DISTINCT FROM, '\x..'::bytea literals, @pN parameters)
            // and always runs through Npgsql, whereas SubSonic writes the SQL dialect of whichever
            // provider is configured, such as SQL Server.
            var sql = new StringBuilder("SELECT ");
            sql.Append(columns.Count == 0 ? "*" : string.Join(", ", columns.Select(c =>
            {
                var m = distinct.Match(c);
                return m.Success ? "DISTINCT " + Resolve(m.Groups[1].Value).Sql : Resolve(c).Sql;
            })));
            sql.Append(" FROM ").Append(fromName);
            foreach (var join in joins)
                sql.Append(' ').Append(join.Kind).Append(' ').Append(join.From.Table.TableName)
                   .Append(" ON ").Append(join.From.QualifiedName).Append(" = ").Append(join.To.QualifiedName);
            for (int i = 0; i < conditions.Count; i++)
                sql.Append(i == 0 ? " WHERE " : " " + conditions[i].Conjunction + " ").Append(Render(conditions[i], parameters));
            return sql.ToString();
        }

        string Render(Condition condition, List<NpgsqlParameter> parameters)
        {
            var column = condition.Column;
            var lhs = column?.QualifiedName;
            if (lhs == null) (lhs, column) = Resolve(condition.Name);
            var value = condition.Value;
            string V(object v, TableSchema.TableColumn c)
            {
                var dbValue = Values.ForDb(v, c);
                if (parameters == null) return Values.Literal(dbValue);
                var p = new NpgsqlParameter("p" + parameters.Count, dbValue);
                parameters.Add(p);
                return "@" + p.ParameterName;
            }
            bool isNull = value == null || value is DBNull;
            switch (condition.Comparison)
            {
                case Comparison.Equals: return lhs + (isNull ? " IS NULL" : " = " + V(value, column));
                case Comparison.NotEquals: return lhs + (isNull ? " IS NOT NULL" : " <> " + V(value, column));
                case Comparison.Is: return lhs + (isNull ? " IS NULL" : " IS NOT DISTINCT FROM " + V(value, column));
                case Comparison.IsNot: return lhs + (isNull ? " IS NOT NULL" : " IS DISTINCT FROM " + V(value, column));
                case Comparison.Like: return lhs + " LIKE " + V(value, null);
                case Comparison.NotLike: return lhs + " NOT LIKE " + V(value, null);
                case Comparison.GreaterThan: return lhs + " > " + V(value, column);
                case Comparison.GreaterOrEquals: return lhs + " >= " + V(value, column);
                case Comparison.LessThan: return lhs + " < " + V(value, column);
                case Comparison.LessOrEquals: return lhs + " <= " + V(value, column);
                case Comparison.In:
                case Comparison.NotIn:
                    var items = (value is IEnumerable e && !(value is string) && !(value is byte[]) ? e.Cast<object>() : new[] { value }).ToList();
                    bool negate = condition.Comparison == Comparison.NotIn;
                    if (items.Count == 0) return negate ? "1 = 1" : "1 = 0";
                    return lhs + (negate ? " NOT IN (" : " IN (") + string.Join(", ", items.Select(x => V(x, column))) + ")";
                default: throw new NotSupportedException("SubSonic: comparison " + condition.Comparison);
            }
        }

        public string BuildSqlStatement() => BuildSql(null);

        NpgsqlCommand CreateCommand(NpgsqlConnection connection)
        {
            var parameters = new List<NpgsqlParameter>();
            var command = new NpgsqlCommand(BuildSql(parameters), connection);
            command.Parameters.AddRange(parameters.ToArray());
            return command;
        }

        public IDataReader ExecuteReader()
        {
            var connection = DataService.OpenConnection(Provider);
            try { return CreateCommand(connection).ExecuteReader(CommandBehavior.CloseConnection); }
            catch { connection.Dispose(); throw; }
        }

        public object ExecuteScalar()
        {
            using (var connection = DataService.OpenConnection(Provider))
            using (var command = CreateCommand(connection))
            {
                var result = command.ExecuteScalar();
                return result is DBNull ? null : result;
            }
        }

        public TResult ExecuteScalar<TResult>() => Values.To<TResult>(ExecuteScalar());

        public DataSet ExecuteDataSet()
        {
            using (var connection = DataService.OpenConnection(Provider))
            using (var command = CreateCommand(connection))
            using (var adapter = new NpgsqlDataAdapter(command))
            {
                var dataSet = new DataSet();
                adapter.Fill(dataSet);
                return dataSet;
            }
        }

        public TList ExecuteAsCollection<TList>() where TList : IList, new()
        {
            var list = new TList();
            var itemType = ItemType(typeof(TList));
            using (var reader = ExecuteReader())
                while (reader.Read()) list.Add(Values.FromRecord(itemType, reader));
            return list;
        }

        public TResult ExecuteSingle<TResult>() where TResult : new()
        {
            using (var reader = ExecuteReader())
                return reader.Read() ? (TResult)Values.FromRecord(typeof(TResult), reader) : default(TResult);
        }

        static Type ItemType(Type listType)
        {
            for (var t = listType; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ActiveList<,>)) return t.GetGenericArguments()[0];
            var generic = listType.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>));
            return generic?.GetGenericArguments()[0]
                ?? throw new InvalidOperationException("SubSonic: cannot tell the item type of " + listType.Name);
        }

        public override string ToString() => BuildSqlStatement();
    }

    /// <summary>
    /// Only IsEqualTo, IsNotEqualTo, Like and In are offered here, whereas SubSonic's Constraint
    /// also has comparisons such as IsGreaterThan, IsLessThan and IsBetweenAnd.
    /// </summary>
    public class Constraint
    {
        readonly SqlQuery query;
        readonly string conjunction, name;
        readonly TableSchema.TableColumn column;

        internal Constraint(SqlQuery query, string conjunction, string name, TableSchema.TableColumn column)
        {
            this.query = query;
            this.conjunction = conjunction;
            this.name = name;
            this.column = column;
        }

        SqlQuery Add(Comparison comparison, object value) => query.AddCondition(conjunction, name, column, comparison, value);

        public SqlQuery IsEqualTo(object value) => Add(Comparison.Equals, value);
        public SqlQuery IsNotEqualTo(object value) => Add(Comparison.NotEquals, value);
        public SqlQuery Like(string pattern) => Add(Comparison.Like, pattern);
        public SqlQuery In(IEnumerable values) => Add(Comparison.In, values);
        public SqlQuery In(params object[] values) => Add(Comparison.In, values);
    }

    /// <summary>
    /// SubSonic's Select also has a parameterless constructor and one taking just column names,
    /// both of which use the default provider. Here the provider name comes first, and a query
    /// built without one throws when it runs unless From was given a TableSchema.Table.
    /// </summary>
    public class Select : SqlQuery
    {
        public Select(string providerName, params string[] columns) : base(providerName, columns) { }
    }
}
