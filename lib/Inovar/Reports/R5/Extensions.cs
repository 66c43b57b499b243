using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace InovarMais.Core.Extensions.Data
{
    public static partial class DataRowExt
    {
        /// <summary>The column's text; "" when the column is missing or null.</summary>
        public static string Try(this DataRow row, string column) => Try(row, column, "");

        /// <summary>The column's value as T; the default when the column is missing, null or not convertible.</summary>
        public static T Try<T>(this DataRow row, string column, T defaultValue)
        {
            if (row == null || !row.Table.Columns.Contains(column) || row.IsNull(column)) return defaultValue;
            try
            {
                return (T)Convert.ChangeType(row[column], typeof(T));
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
            {
                return defaultValue;
            }
        }
    }
}

namespace InovarMais.Core.Extensions.Collections
{
    public static partial class CollectionExt
    {
        /// <summary>True when the value is one of the given ones.</summary>
        public static bool IsIn<T>(this T value, IEnumerable<T> values) => values.Contains(value);
    }
}

namespace InovarMais.Reporting
{
    /// <summary>Helpers of the report classes (the PDF rendering is ReportExtensions.ToPDF).</summary>
    public static partial class Extensions
    {
    }
}

namespace InovarDal.DataStructRegular
{
    /// <summary>A class's lesson-summary setting (kept in DadosExtraTurma).</summary>
    public partial class ConfigTurmaSumario
    {
        /// <summary>Lessons given are counted from the class's lesson summaries.</summary>
        public bool CalculaAulasPelosSumarios { get; set; }
    }
}
