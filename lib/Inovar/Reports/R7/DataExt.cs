using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace InovarMais.Core.Shared
{
    /// <summary>The format a printed document is asked for.</summary>
    public enum DownloadContentType { PDF }
}

namespace InovarMais.Core.Extensions.Data
{
    public static class DataTableTypedListExt
    {
        /// <summary>One T per row: each settable property takes the column of its name (any case); missing columns and nulls leave the default.</summary>
        public static List<T> ToTypedList<T>(this DataTable table) where T : new()
        {
            var props = typeof(T).GetProperties().Where(p => p.CanWrite && p.GetIndexParameters().Length == 0).ToList();
            var list = new List<T>();
            if (table == null) return list;
            foreach (DataRow row in table.Rows)
            {
                var item = new T();
                foreach (var p in props)
                {
                    var col = table.Columns.Cast<DataColumn>().FirstOrDefault(c => string.Equals(c.ColumnName, p.Name, StringComparison.OrdinalIgnoreCase));
                    if (col == null || row[col] == DBNull.Value) continue;
                    var type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                    var value = row[col];
                    if (type == typeof(string)) value = value is DateTime d ? d.ToString("dd/MM/yyyy") : Convert.ToString(value);
                    else if (type.IsEnum) value = Enum.ToObject(type, Convert.ToInt32(value));
                    else if (!type.IsInstanceOfType(value)) value = Convert.ChangeType(value, type);
                    p.SetValue(item, value);
                }
                list.Add(item);
            }
            return list;
        }
    }
}
