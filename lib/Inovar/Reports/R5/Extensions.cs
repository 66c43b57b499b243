using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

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
    /// <summary>A class's lesson-summary setting (class extra data, Turma.DadosExtra).</summary>
    public partial class ConfigTurmaSumario
    {
    }
}
