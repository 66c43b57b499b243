// Stand-in for Telerik.Reporting (NuGet serves none): a report is a name and the data it was given; the renderer is a
// plain one, not a layout engine: it writes that data as lines of text in a PDF, so a reader sees the values that came
// from the database.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Telerik.Reporting
{
    public class Report
    {
        public string Name { get; set; }

        /// <summary>The report's data: an object (its public properties and fields), a DataTable or a list of either.</summary>
        public object DataSource { get; set; }
    }
}

namespace Telerik.Reporting.Processing
{
    public class RenderingResult
    {
        public byte[] DocumentBytes { get; internal set; }
    }

    public class ReportProcessor
    {
        /// <summary>Renders the report's name and data; only "PDF" is supported.</summary>
        public RenderingResult RenderReport(string format, Report report)
        {
            // Telerik's processor also renders to formats such as images, Word and Excel. Here any
            // format but PDF throws NotSupportedException.
            if (!string.Equals(format, "PDF", StringComparison.OrdinalIgnoreCase)) throw new NotSupportedException(format);
            var lines = new List<string> { report.Name ?? report.GetType().Name, "" };
            Write(report.DataSource, lines, "");
            return new RenderingResult { DocumentBytes = Pdf(lines) };
        }

        private static void Write(object data, List<string> lines, string indent)
        {
            switch (data)
            {
                case null: return;
                case string text: lines.Add(indent + text); return;
                case DataTable table:
                    foreach (DataRow row in table.Rows)
                    {
                        lines.Add(indent + string.Join(" | ", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName + ": " + Text(row[c]))));
                    }
                    return;
                case IEnumerable items:
                    foreach (var item in items) Write(item, lines, indent);
                    return;
            }
            if (Simple(data.GetType())) { lines.Add(indent + Text(data)); return; }
            var members = data.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0)
                .Select(p => (p.Name, Value: p.GetValue(data)))
                .Concat(data.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).Select(f => (f.Name, Value: f.GetValue(data))));
            foreach (var (name, value) in members)
            {
                if (value == null || value is byte[]) continue;
                if (Simple(value.GetType())) lines.Add(indent + name + ": " + Text(value));
                else { lines.Add(indent + name + ":"); Write(value, lines, indent + "  "); }
            }
        }

        private static bool Simple(Type type) => type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime);

        private static string Text(object value) => value is DateTime d ? d.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);

        /// <summary>A PDF of A4 pages, 60 lines each, in Helvetica with the Latin-1 (WinAnsi) characters.</summary>
        private static byte[] Pdf(List<string> lines)
        {
            var pages = Enumerable.Range(0, Math.Max(1, (lines.Count + 59) / 60)).Select(i => lines.Skip(i * 60).Take(60).ToList()).ToList();
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>" };
            var kids = new List<string>();
            foreach (var page in pages)
            {
                var content = new StringBuilder("BT /F1 10 Tf 12 TL 40 800 Td\n");
                // Where Telerik lays text out in the report's boxes, long lines here run off the
                // page unwrapped, and Latin1.GetBytes turns any character outside Latin-1 into
                // '?'.
                foreach (var line in page) content.Append('(').Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
                content.Append("ET");
                objects.Add($"<< /Length {Latin1.GetByteCount(content.ToString())} >>\nstream\n{content}\nendstream");
                objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {objects.Count} 0 R >>");
                kids.Add($"{objects.Count} 0 R");
            }
            objects[1] = $"<< /Type /Pages /Kids [{string.Join(" ", kids)}] /Count {kids.Count} >>";

            var output = new MemoryStream();
            void Put(string s) { var b = Latin1.GetBytes(s); output.Write(b, 0, b.Length); }
            Put("%PDF-1.4\n");
            var offsets = new List<long>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(output.Position);
                Put($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = output.Position;
            Put($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets) Put($"{offset:D10} 00000 n \n");
            Put($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return output.ToArray();
        }

        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");
    }
}
