// Stand-in for SubSonic (NuGet serves none): table/column descriptions that DAL classes declare, registered by provider and name.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SubSonic
{
    public class TableSchema
    {
        static readonly ConcurrentDictionary<string, Table> registry = new ConcurrentDictionary<string, Table>(StringComparer.OrdinalIgnoreCase);

        internal static Table Find(string providerName, string tableName)
        {
            if (registry.TryGetValue((providerName ?? "") + "|" + tableName, out var table)) return table;
            return registry.Values.FirstOrDefault(t => string.Equals(t.TableName, tableName, StringComparison.OrdinalIgnoreCase));
        }

        public class Table
        {
            public Table(string tableName, string providerName)
            {
                TableName = tableName;
                Provider = providerName;
                registry[(providerName ?? "") + "|" + tableName] = this;
            }

            public string TableName { get; }
            public string Provider { get; }
            public List<TableColumn> Columns { get; } = new List<TableColumn>();
            public TableColumn PrimaryKey => Columns.FirstOrDefault(c => c.IsPrimaryKey);

            public TableColumn AddColumn(string columnName, DbType dataType, bool isPrimaryKey = false, bool autoIncrement = false)
            {
                var column = new TableColumn(this, columnName, dataType) { IsPrimaryKey = isPrimaryKey, AutoIncrement = autoIncrement };
                Columns.Add(column);
                return column;
            }

            public TableColumn GetColumn(string columnName) =>
                Columns.FirstOrDefault(c => string.Equals(c.ColumnName, columnName, StringComparison.OrdinalIgnoreCase));

            public override string ToString() => TableName;
        }

        public class TableColumn
        {
            public TableColumn(Table table, string columnName, DbType dataType)
            {
                Table = table;
                ColumnName = columnName;
                DataType = dataType;
            }

            public Table Table { get; set; }
            public string ColumnName { get; set; }
            public DbType DataType { get; set; }
            public bool IsPrimaryKey { get; set; }
            public bool AutoIncrement { get; set; }
            public string QualifiedName => Table.TableName + "." + ColumnName;

            public override string ToString() => QualifiedName;
        }
    }
}
