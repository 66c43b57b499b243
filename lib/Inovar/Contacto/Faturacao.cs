/*
 * Reads a student's customer accounts and their documents from a PostgreSQL billing database
 * through Npgsql, and renders one document as a PDF. Every query goes through Q, which opens its
 * own connection from the given connection string and binds the values in order as @p0, @p1 and so
 * on. Linhas turns Documento rows into account lines for a WHERE tail the caller supplies.
 * GetContaCorrenteGeralByNIF adds a running balance to those lines, and ImprimirDocumentos turns
 * one line into report rows. The service keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;
using Npgsql;

namespace Faturacao.ExternalServices
{
    public partial class APIResponse<T>
    {
        /// <summary>
        /// When the account has no documents, Success stays false, Message gives the reason and
        /// Dados stays null.
        /// </summary>
        public bool Success { get; set; }
        public string Message { get; set; }
        public T Dados { get; set; }
    }
}

namespace Faturacao.ExternalServices.Domain
{
    /// <summary>A customer account's totals.</summary>
    public partial class CabecalhoContaCorrente
    {
        public string CodigoCliente { get; set; }
        public double Debito { get; set; }
        public double Credito { get; set; }
        /// <summary>
        /// Debito minus Credito summed over all of the account's documents.
        /// </summary>
        public double Saldo { get; set; }
    }

    /// <summary>A document of the account; Saldo is the account's balance after it, Pendente what is still due on it.</summary>
    public partial class LinhaContaCorrente
    {
        public string IdDoc { get; set; }
        public string TipoDoc { get; set; }
        public string Documento { get; set; }
        public DateTime DataDoc { get; set; }
        public string Descricao { get; set; }
        public double Debito { get; set; }
        public double Credito { get; set; }
        /// <summary>
        /// Not read from the database: GetContaCorrenteGeralByNIF fills it, and it stays 0 on lines
        /// from other callers.
        /// </summary>
        public double Saldo { get; set; }
        public double Pendente { get; set; }
    }

    public partial class ContaCorrenteEstruturada
    {
        public CabecalhoContaCorrente LinhaCabecalho { get; set; }
        /// <summary>
        /// Starts as an empty list, so a new structure never has a null list of details.
        /// </summary>
        public List<LinhaContaCorrente> LinhasDetalhe { get; set; } = new List<LinhaContaCorrente>();
    }
}

namespace Faturacao.Services
{
    /// <summary>The billing library: customer accounts and their documents in the billing database whose connection string is given.</summary>
    public partial class FaturacaoService
    {
        /// <summary>The customer accounts that bill the student.</summary>
        public List<string> GetCodigosClientesParaContaCorrente(string connDB, int alunoId) =>
            Q(connDB, "SELECT DISTINCT CodigoCliente FROM ClienteAluno WHERE Fk_Aluno = @p0 ORDER BY CodigoCliente", alunoId).Rows.Cast<DataRow>().Select(r => (string)r[0]).ToList();

        /// <summary>The account's documents in date order with the running balance; no success for an account without documents.</summary>
        public APIResponse<List<ContaCorrenteEstruturada>> GetContaCorrenteGeralByNIF(string connDB, string codigoCliente)
        {
            // Ordering by date and then id fixes the order of same-day documents, so the running
            // balance comes out the same on every call.
            var linhas = Linhas(connDB, "CodigoCliente = @p0 ORDER BY DataDoc, IdDoc", codigoCliente);
            if (linhas.Count == 0) return new APIResponse<List<ContaCorrenteEstruturada>> { Message = "A conta não tem movimentos." };
            double saldo = 0;
            // The chained assignment updates the total first and then stores it on the line: a
            // debit of 100 followed by a credit of 40 gives Saldo values of 100 and then 60.
            foreach (var linha in linhas) linha.Saldo = saldo += linha.Debito - linha.Credito;
            // The header's Saldo equals the last line's Saldo.
            var cabecalho = new CabecalhoContaCorrente { CodigoCliente = codigoCliente, Debito = linhas.Sum(x => x.Debito), Credito = linhas.Sum(x => x.Credito), Saldo = saldo };
            return new APIResponse<List<ContaCorrenteEstruturada>>
            {
                Success = true,
                Dados = new List<ContaCorrenteEstruturada> { new ContaCorrenteEstruturada { LinhaCabecalho = cabecalho, LinhasDetalhe = linhas } },
            };
        }

        /// <summary>True when the document is of one of the accounts that bill the student.</summary>
        public bool DocumentoPertenceAoAluno(string connDB, int alunoId, string idDoc) =>
            Q(connDB, "SELECT 1 FROM Documento d JOIN ClienteAluno c ON c.CodigoCliente = d.CodigoCliente WHERE d.IdDoc = @p0 AND c.Fk_Aluno = @p1", idDoc ?? "", alunoId).Rows.Count > 0;

        /// <summary>The document printed as a PDF, the given number of copies (a second copy marked so), with the school's NIB for payment when asked; null when there is no such document.</summary>
        public byte[] ImprimirDocumentos(string connDB, string idDoc, string tipoDoc, bool segundaVia, bool comNib, string nib, int copias)
        {
            // Null ids are bound as empty strings.
            var doc = Linhas(connDB, "IdDoc = @p0 AND TipoDoc = @p1", idDoc ?? "", tipoDoc ?? "").FirstOrDefault();
            if (doc == null) return null;
            // A copias value below 1 still prints one copy. For example, copias = 3 gives
            // Original, Cópia, Cópia, or three copies marked "2.ª via" when segundaVia is set.
            var vias = Enumerable.Range(1, Math.Max(1, copias)).Select(i => new
            {
                Via = segundaVia ? "2.ª via" : i == 1 ? "Original" : "Cópia",
                doc.Documento,
                Data = doc.DataDoc,
                doc.Descricao,
                Valor = (doc.Debito + doc.Credito).ToString("0.00"),
                Pendente = doc.Pendente.ToString("0.00"),
                NIB = comNib ? nib : null,
            }).ToList();
            // The report gets only a name and the rows as its data source, and ReportProcessor
            // renders it in the "PDF" format.
            var report = new Telerik.Reporting.Report { Name = doc.Documento, DataSource = vias };
            return new Telerik.Reporting.Processing.ReportProcessor().RenderReport("PDF", report).DocumentBytes;
        }

        private static List<LinhaContaCorrente> Linhas(string connDB, string condicao, params object[] valores) =>
            Q(connDB, "SELECT IdDoc, TipoDoc, Documento, DataDoc, Descricao, Debito, Credito, Pendente FROM Documento WHERE " + condicao, valores).Rows.Cast<DataRow>()
                .Select(r => new LinhaContaCorrente
                {
                    IdDoc = (string)r["IdDoc"],
                    TipoDoc = (string)r["TipoDoc"],
                    Documento = (string)r["Documento"],
                    DataDoc = (DateTime)r["DataDoc"],
                    Descricao = r["Descricao"] as string,
                    Debito = Convert.ToDouble(r["Debito"]),
                    Credito = Convert.ToDouble(r["Credito"]),
                    Pendente = Convert.ToDouble(r["Pendente"]),
                }).ToList();

        private static DataTable Q(string connDB, string sql, params object[] valores)
        {
            using (var cnn = new NpgsqlConnection(connDB))
            using (var cmd = new NpgsqlCommand(sql, cnn))
            {
                cnn.Open();
                // Names p0, p1 and so on match the @p0 and @p1 placeholders in the SQL.
                for (int i = 0; i < valores.Length; i++) cmd.Parameters.AddWithValue("p" + i, valores[i]);
                var table = new DataTable();
                // Load reads every row before the connection is disposed, so the returned table
                // can still be used after the method ends.
                using (var reader = cmd.ExecuteReader()) table.Load(reader);
                return table;
            }
        }
    }
}
