using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace InovarMais.Core.Extensions
{
    public static partial class StringExt
    {
        /// <summary>Whether the text is a whole number.</summary>
        public static bool IsInteger(this string value) => int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _);
    }

    public static partial class DateExt
    {
        /// <summary>dd/MM/yyyy; the text given for an empty date (1900 or before).</summary>
        public static string To_ddmmyyyy_ZeroPadded(this DateTime date, string vazia) => date.Year <= 1900 ? vazia : date.To_ddmmyyyy_ZeroPadded();
    }
}

namespace InovarMais.Core.Extensions.Dates
{
    public static partial class DatesExt
    {
        /// <summary>Whether the text reads as a date (see StringExt.ToDate).</summary>
        public static bool IsDate(string value) => value.ToDate() != null;
    }
}

namespace InovarMais.Core.Extensions.Data
{
    public static class DataTableDicionarios
    {
        /// <summary>The table's rows as key column (a whole number) → value column (its text).</summary>
        public static Dictionary<int, string> ToDictionary(this DataTable table, string chave, string valor)
        {
            var dict = new Dictionary<int, string>();
            foreach (DataRow row in table.Rows) dict[Convert.ToInt32(row[chave])] = row[valor] is DBNull ? null : Convert.ToString(row[valor]);
            return dict;
        }
    }
}
