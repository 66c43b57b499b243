// Stand-in for SubSonic (NuGet serves none): base class of the generated DAL records (load by key/param, insert/update/delete).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Npgsql;

namespace SubSonic
{
    public abstract class ActiveRecord<T> : IActiveRecord where T : ActiveRecord<T>, new()
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        readonly List<string> dirty = new List<string>();

        protected ActiveRecord() { IsNew = true; }

        public abstract TableSchema.Table GetSchema();

        public bool IsNew { get; private set; }
        public bool IsLoaded { get; private set; }

        public TValue GetColumnValue<TValue>(string columnName) =>
            values.TryGetValue(columnName, out var value) ? Values.To<TValue>(value) : default(TValue);

        public void SetColumnValue(string columnName, object value)
        {
            values[columnName] = value;
            if (!dirty.Contains(columnName, StringComparer.OrdinalIgnoreCase)) dirty.Add(columnName);
        }

        TableSchema.TableColumn PrimaryKeyOf(TableSchema.Table schema) =>
            schema.PrimaryKey ?? throw new InvalidOperationException($"SubSonic: table {schema.TableName} declares no primary key.");

        public void LoadByKey(object keyValue)
        {
            var schema = GetSchema();
            LoadFirst(new Select(schema.Provider).From(schema).Where(PrimaryKeyOf(schema)).IsEqualTo(keyValue));
        }

        public void LoadByParam(string columnName, object value)
        {
            var schema = GetSchema();
            LoadFirst(new Select(schema.Provider).From(schema).Where(columnName).IsEqualTo(value));
        }

        void LoadFirst(SqlQuery query)
        {
            using (var reader = query.ExecuteReader())
            {
                if (reader.Read()) Load(reader);
                else { values.Clear(); dirty.Clear(); IsNew = true; IsLoaded = false; }
            }
        }

        public void Load(DataRow row)
        {
            values.Clear();
            foreach (DataColumn column in row.Table.Columns)
                if (!values.ContainsKey(column.ColumnName)) values[column.ColumnName] = row[column];
            MarkLoaded();
        }

        // Reads the reader's current row; with duplicate names (joined SELECT *) the first column wins.
        public void Load(IDataReader reader)
        {
            values.Clear();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                var name = reader.GetName(i);
                if (!values.ContainsKey(name)) values[name] = reader.GetValue(i);
            }
            MarkLoaded();
        }

        void MarkLoaded()
        {
            dirty.Clear();
            IsNew = false;
            IsLoaded = true;
        }

        public void Save() => Save(null);

        // INSERT (changed columns, autoincrement ones left to the database, row read back) when new, else UPDATE of the changed columns by primary key.
        public void Save(string userName)
        {
            var schema = GetSchema();
            var now = DateTime.Now;
            SetAudit(schema, IsNew ? "CreatedOn" : null, now);
            SetAudit(schema, "ModifiedOn", now);
            if (userName != null)
            {
                SetAudit(schema, IsNew ? "CreatedBy" : null, userName);
                SetAudit(schema, "ModifiedBy", userName);
            }

            using (var connection = DataService.OpenConnection(schema.Provider))
            using (var command = new NpgsqlCommand { Connection = connection })
            {
                string P(string columnName, object value)
                {
                    var p = command.Parameters.AddWithValue("p" + command.Parameters.Count, Values.ForDb(value, schema.GetColumn(columnName)));
                    return "@" + p.ParameterName;
                }

                if (IsNew)
                {
                    var columns = dirty.Where(c => schema.GetColumn(c)?.AutoIncrement != true).ToList();
                    command.CommandText = columns.Count == 0
                        ? $"INSERT INTO {schema.TableName} DEFAULT VALUES RETURNING *"
                        : $"INSERT INTO {schema.TableName} ({string.Join(", ", columns)}) VALUES ({string.Join(", ", columns.Select(c => P(c, values[c])))}) RETURNING *";
                    using (var reader = command.ExecuteReader())
                        if (reader.Read()) Load(reader);
                    return;
                }

                var key = PrimaryKeyOf(schema);
                var changed = dirty.Where(c => !string.Equals(c, key.ColumnName, StringComparison.OrdinalIgnoreCase)).ToList();
                if (changed.Count == 0) return;
                var set = string.Join(", ", changed.Select(c => c + " = " + P(c, values[c])));
                values.TryGetValue(key.ColumnName, out var keyValue);
                command.CommandText = $"UPDATE {schema.TableName} SET {set} WHERE {key.ColumnName} = {P(key.ColumnName, keyValue)}";
                command.ExecuteNonQuery();
                dirty.Clear();
            }
        }

        void SetAudit(TableSchema.Table schema, string columnName, object value)
        {
            if (columnName != null && schema.GetColumn(columnName) != null && !dirty.Contains(columnName, StringComparer.OrdinalIgnoreCase))
                SetColumnValue(columnName, value);
        }

        public static int Delete(object keyValue)
        {
            var schema = new T().GetSchema();
            return Delete(schema, schema.PrimaryKey ?? throw new InvalidOperationException($"SubSonic: table {schema.TableName} declares no primary key."), keyValue);
        }

        public static int Delete(string columnName, object value)
        {
            var schema = new T().GetSchema();
            return Delete(schema, schema.GetColumn(columnName) ?? new TableSchema.TableColumn(schema, columnName, DbType.Object), value);
        }

        /// <summary>
        /// In this stub both static Delete overloads always run a physical DELETE, whereas SubSonic
        /// 2's static Delete marks the matching rows deleted through an UPDATE when the table has a
        /// Deleted or IsDeleted column.
        /// </summary>
        static int Delete(TableSchema.Table schema, TableSchema.TableColumn column, object value)
        {
            using (var connection = DataService.OpenConnection(schema.Provider))
            using (var command = new NpgsqlCommand($"DELETE FROM {schema.TableName} WHERE {column.ColumnName} = @p0", connection))
            {
                command.Parameters.AddWithValue("p0", Values.ForDb(value, column));
                return command.ExecuteNonQuery();
            }
        }
    }
}
