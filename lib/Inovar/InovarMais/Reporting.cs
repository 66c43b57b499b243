using System.Collections.Generic;
using Telerik.Reporting;
using Telerik.Reporting.Processing;

namespace InovarMais.Reporting
{
    /// <summary>Base of the maker's report classes: they are given their header data and their rows, and render to PDF.</summary>
    public class RelatorioBase : Report
    {
        private readonly List<object> dados = new List<object>();

        public RelatorioBase(string nome, object cabecalho = null)
        {
            Name = nome;
            DataSource = dados;
            if (cabecalho != null) dados.Add(cabecalho);
        }

        /// <summary>The report's fields (an object whose properties the report prints).</summary>
        public void SetToReport(object formula) => dados.Add(formula);

        /// <summary>A table or list of rows for the report's body.</summary>
        public void AddSource(object source) => dados.Add(source);
    }

    public static class ReportExtensions
    {
        public static byte[] ToPDF(this Report report) => new ReportProcessor().RenderReport("PDF", report).DocumentBytes;
    }
}
