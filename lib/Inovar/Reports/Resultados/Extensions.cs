using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace InovarMais.Core.Extensions.Data
{
    /// <summary>Safe reads of table cells.</summary>
    public static class DataRows
    {
        /// <summary>The cell as text; "" when the column is missing or the cell is null.</summary>
        public static string Try(this DataRow row, string column) => Try(row, column, "");

        /// <summary>The cell converted to T; the default when the column is missing, the cell is null or does not convert.</summary>
        public static T Try<T>(this DataRow row, string column, T valorDefeito)
        {
            if (row == null || !row.Table.Columns.Contains(column) || row[column] == DBNull.Value) return valorDefeito;
            try { return (T)Convert.ChangeType(row[column], typeof(T)); }
            catch (Exception) { return valorDefeito; }
        }

        /// <summary>Each row as a new T whose writable properties take the cells of the same name.</summary>
        public static List<T> ToTypedList<T>(this DataTable table) where T : new()
        {
            var props = typeof(T).GetProperties().Where(p => p.CanWrite && table.Columns.Contains(p.Name)).ToList();
            return table.Rows.Cast<DataRow>().Select(row =>
            {
                var item = new T();
                foreach (var p in props)
                    if (row[p.Name] != DBNull.Value) p.SetValue(item, Convert.ChangeType(row[p.Name], Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType));
                return item;
            }).ToList();
        }
    }
}

namespace InovarMais.Core.Extensions.Collections
{
    public static class Lists
    {
        public static bool IsIn<T>(this T value, params T[] values) => values.Contains(value);
    }

    public static class Dicts
    {
        /// <summary>The key's value, else the default given.</summary>
        public static V Try<K, V>(this IDictionary<K, V> dict, K key, V valorDefeito) => dict != null && dict.TryGetValue(key, out var v) ? v : valorDefeito;
    }
}

namespace InovarMais.Core.Extensions.Dates
{
    public static partial class DatesExt
    {
        public static string To_ddmmyyyy_ZeroPadded(this DateTime date) => InovarMais.Core.Extensions.DateExt.To_ddmmyyyy_ZeroPadded(date);
    }
}

namespace InovarMais.Core.Extensions.Enums
{
    public static class EnumsExt
    {
        public static string GetDescription(this Enum value) => InovarMais.Core.Extensions.EnumExt.GetDescription(value);
    }
}

namespace InovarMais.Core.Extensions.Linq { internal static class NamespaceMarkerResultados { } }

namespace InovarMais.Core.Extensions
{
    public static class WeekExt
    {
        /// <summary>The dates of the week (Monday to Sunday) holding the date; Monday to Friday only when onlyWeekdays.</summary>
        public static List<DateTime> GetWeekDates(this DateTime date, bool onlyWeekdays = true)
        {
            var monday = date.Date.AddDays(-(((int)date.DayOfWeek + 6) % 7));
            return Enumerable.Range(0, onlyWeekdays ? 5 : 7).Select(i => monday.AddDays(i)).ToList();
        }
    }
}
