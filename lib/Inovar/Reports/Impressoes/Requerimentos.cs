/*
 * Fills, stores and prints requests filed for a student: registration requests (EB020) and
 * requests to drop subjects (S08). Both go through PedidosConsultaService: Preencher fills the
 * fields every request shares from the student and class, the caller adds its own fields, Guardar
 * can insert the request with its values serialised as JSON into the imagens database,
 * GetPedidoConsulta reads it back to build the portal stamp, and Imprimir renders the PDF. A
 * stored request is reprinted by deserialising its JsonData with GetDeserializeJsonData and
 * passing the result to GetReportWithValues.
 */
using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;
using InovarMais.Reporting;
using InovarServices.Enumeracoes;
using Newtonsoft.Json;

namespace InovarDal
{
    /// <summary>Request types a guardian can file on the portal; the number is the type's id in TipoRequerimento.</summary>
    public enum Tipo { DisciplinasESolicitacoesParaExcluir = 1 }
}

namespace InovarDal.ImagensOrmModel
{
    /// <summary>A request filed on the portal, with the form values it was printed with (JSON).</summary>
    public partial class PedidosConsulta
    {
        public int TipoRequerimento { get; set; }
        public DateTime Data { get; set; }
        public string EmailEE { get; set; }
        /// <summary>
        /// Holds the whole formula object serialised by Guardar with Json.NET;
        /// GetDeserializeJsonData turns it back into a formula type.
        /// </summary>
        public string JsonData { get; set; }
    }
}

namespace Relatorios.Alunos
{
    /// <summary>The fields every printed request carries.</summary>
    public class RequerimentoFormula
    {
        /// <summary>
        /// Imprimir passes this as the report id, so it selects the layout that prints the formula.
        /// </summary>
        public string NomeMod { get; set; }
        public string NomeEscola { get; set; }
        public string TipoOrgaoGestao { get; set; }
        public string NomeAluno { get; set; }
        public int NumeroProcesso { get; set; }
        public string Turma { get; set; }
        /// <summary>
        /// Preencher fills it as a span, e.g. 2023 gives "2023/2024".
        /// </summary>
        public string AnoLetivo { get; set; }
        /// <summary>
        /// Preencher leaves it empty unless the caller asked for the reason to be included.
        /// </summary>
        public string Motivo { get; set; }
        public string Localidade { get; set; }
        /// <summary>
        /// Date text supplied by the caller and printed as given; Data holds the DateTime passed
        /// alongside it.
        /// </summary>
        public string DataExtenso { get; set; }
        public string Utilizador { get; set; }
        public DateTime Data { get; set; }
    }
}

namespace Relatorios.Alunos.EB020
{
    /// <summary>A filled registration request.</summary>
    public partial class Formula : RequerimentoFormula
    {
        /// <summary>
        /// The Designacao of the request type from TipoRequerimento; empty when that id has no row.
        /// </summary>
        public string TipoRequerimento { get; set; }
    }

    /// <summary>The portal stamp on a reprinted request: when it was filed and the guardian's e-mail.</summary>
    public partial class PedidoConsulta
    {
        /// <summary>
        /// Both values arrive already formatted: callers pass the stored Data as "dd-MM-yyyy HH:mm"
        /// and the stored EmailEE.
        /// </summary>
        public PedidoConsulta(string dataPedido, string emailEE)
        {
            DataPedido = dataPedido;
            EmailEE = emailEE;
        }

        public string DataPedido { get; set; }
        public string EmailEE { get; set; }
    }
}

namespace Relatorios.Alunos.SEC008_RequerimentoV2
{
    /// <summary>A filled request to drop subjects.</summary>
    public partial class Formula : RequerimentoFormula
    {
        public partial class Disciplina
        {
            /// <summary>
            /// Filled from the Disciplinas column of each row S08.GetReport receives.
            /// </summary>
            public string Disciplinas { get; set; }
            public string Turma { get; set; }
        }

        /// <summary>
        /// Starts empty so S08.GetReport can add to it at once; stays empty when the input table
        /// has no rows.
        /// </summary>
        public List<Disciplina> Disciplinas { get; set; } = new List<Disciplina>();
    }
}

namespace InovarServices.EnsinoSecundario
{
    /// <summary>Requests filed on the portal, kept in the imagens database.</summary>
    public static partial class PedidosConsultaService
    {
        /// <summary>The request of that id; an empty one when there is none.</summary>
        public static InovarDal.ImagensOrmModel.PedidosConsulta GetPedidoConsulta(int id)
        {
            // Reads one row by key and, unlike the list query in GetPedidosConsulta, includes
            // JsonData.
            var rows = Sql.Q(BdItem.imagens, "SELECT Pk_PedidosConsulta, Fk_Matricula, Fk_Aluno, TipoRequerimento, Data, EmailEE, JsonData FROM PedidosConsulta WHERE Pk_PedidosConsulta = @p0", id);
            // No row gives a new object rather than null, so callers can read its fields without a
            // null check.
            if (rows.Rows.Count == 0) return new InovarDal.ImagensOrmModel.PedidosConsulta();
            var r = rows.Rows[0];
            // A null EmailEE becomes "", so the stamp always gets a string; JsonData stays null
            // when nothing was stored.
            return new InovarDal.ImagensOrmModel.PedidosConsulta
            {
                Pk_PedidosConsulta = Convert.ToInt32(r["Pk_PedidosConsulta"]),
                Fk_Matricula = Convert.ToInt32(r["Fk_Matricula"]),
                Fk_Aluno = Convert.ToInt32(r["Fk_Aluno"]),
                TipoRequerimento = Convert.ToInt32(r["TipoRequerimento"]),
                Data = Convert.ToDateTime(r["Data"]),
                EmailEE = r["EmailEE"] as string ?? "",
                JsonData = r["JsonData"] as string,
            };
        }

        /// <summary>The form values the request was printed with (Item1), and the request.</summary>
        public static Tuple<T, InovarDal.ImagensOrmModel.PedidosConsulta> GetDeserializeJsonData<T>(int id)
        {
            // When there is no request or it holds no values, Item1 is default(T), which is null
            // for the formula classes, and Item2 is the empty request from GetPedidoConsulta.
            var pedido = GetPedidoConsulta(id);
            // Json.NET by default skips JSON members that T lacks and leaves T's unmatched
            // properties at their defaults.
            return Tuple.Create(string.IsNullOrEmpty(pedido.JsonData) ? default(T) : JsonConvert.DeserializeObject<T>(pedido.JsonData), pedido);
        }

        /// <summary>Files a request with its form values; the guardian's e-mail is the student's EmailEE. Returns the new id.</summary>
        internal static int Guardar(int idMatricula, int idAluno, int tipoRequerimento, TiposEnsino tipoEnsino, string utilizador, DateTime data, object formula)
        {
            // The e-mail is read at filing time and stored with the request, so later edits to the
            // student record don't change it; a missing student or null e-mail stores "".
            var email = Sql.Scalar(BdItem.Ident, "SELECT EmailEE FROM IdentAluno WHERE Pk_IdentAluno = @p0", idAluno) as string;
            // RETURNING yields the new key in the same statement. Because formula is typed object,
            // Json.NET serialises its runtime type, so subtype fields such as TipoRequerimento or
            // Disciplinas are saved too.
            return Convert.ToInt32(Sql.Scalar(BdItem.imagens,
                "INSERT INTO PedidosConsulta (Fk_Matricula, Fk_Aluno, TipoRequerimento, TipoEnsino, Utilizador, Data, EmailEE, JsonData) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7) RETURNING Pk_PedidosConsulta",
                idMatricula, idAluno, tipoRequerimento, (int)tipoEnsino, utilizador, data, email ?? "", JsonConvert.SerializeObject(formula)));
        }

        /// <summary>Fills the fields every request prints, from the student and the class (in the database of the teaching type).</summary>
        internal static T Preencher<T>(T f, TiposEnsino tipoEnsino, int fkAluno, int idTurma, int anoLectivo, bool incluirMotivo, string textoMotivo, string nomeMod,
            string tipoOrgaoGestao, string nomeImpressao, string localidadeEscola, string dataString, string user, DateTime data) where T : Relatorios.Alunos.RequerimentoFormula
        {
            var aluno = new InovarDal.DALIDENT.IdentAluno(fkAluno);
            // The class is read from the database BasesDados.De picks for the teaching type; an id
            // with no row leaves Turma empty.
            var turma = Sql.Q(BasesDados.De(tipoEnsino), "SELECT Fk_Ano, Designacao FROM Turma WHERE Pk_Turma = @p0", idTurma);
            f.NomeMod = nomeMod;
            f.NomeEscola = nomeImpressao;
            f.TipoOrgaoGestao = tipoOrgaoGestao;
            f.NomeAluno = aluno.Nome;
            f.NumeroProcesso = aluno.NumeroProcesso;
            // The abbreviated year name followed by the class designation, e.g. "7º A".
            f.Turma = turma.Rows.Count == 0 ? "" : $"{NomeAnoEscolarService.GetNomeAnoAbreviadoTurma(Convert.ToInt32(turma.Rows[0]["Fk_Ano"]))} {turma.Rows[0]["Designacao"]}";
            f.AnoLetivo = anoLectivo + "/" + (anoLectivo + 1);
            // With incluirMotivo false the reason becomes ""; with it true, textoMotivo is copied
            // as given.
            f.Motivo = incluirMotivo ? textoMotivo : "";
            f.Localidade = localidadeEscola;
            f.DataExtenso = dataString;
            f.Utilizador = user;
            f.Data = data;
            // Returns the same object it received, typed as T, so callers keep their subtype's
            // fields.
            return f;
        }

        /// <summary>Prints a request; a copy filed on the portal carries its stamp.</summary>
        internal static byte[] Imprimir(Relatorios.Alunos.RequerimentoFormula formula, bool carimboConsulta, Relatorios.Alunos.EB020.PedidoConsulta pedido)
        {
            // A null formula yields null rather than a PDF; a reprint passes what deserialisation
            // returned, which is null when no values were stored.
            if (formula == null) return null;
            // NomeMod picks the layout; a null NomeMod becomes an empty name.
            var report = new RelatorioBase(formula.NomeMod ?? "", formula);
            // The stamp is added as a second data source only when asked for and available, so an
            // unfiled request never carries it.
            if (carimboConsulta && pedido != null) report.AddSource(pedido);
            return report.ToPDF();
        }
    }
}

namespace InovarServices.EnsinoSecundario.Impressao
{
    /// <summary>Prints the registration requests (EB020).</summary>
    public partial class EB020
    {
        public partial class Requerimento
        {
            public int Id { get; set; }
            public string Designacao { get; set; }
        }

        /// <summary>The request types a guardian can choose.</summary>
        public static List<Requerimento> GetTiposRequerimento()
        {
            // Only active types, in alphabetical order of their name.
            return Sql.Q(BdItem.basico, "SELECT Pk_TipoRequerimento, Designacao FROM TipoRequerimento WHERE Activo ORDER BY Designacao").Rows.Cast<DataRow>()
                .Select(r => new Requerimento { Id = Convert.ToInt32(r["Pk_TipoRequerimento"]), Designacao = r["Designacao"] as string }).ToList();
        }

        /// <summary>
        /// The regular and vocational entry points differ only in the teaching type passed on,
        /// which picks the class database in Preencher and is stored with a filed request.
        /// </summary>
        public byte[] GetReportEnsinoRegular(int fkAluno, int fkMatricula, InovarDal.Tipo tipo, int idTurma, bool incluirMotivo, int anoLectivo, string tipoOrgaoGestao,
            string nomeImpressao, string nomeMod, string localidadeEscola, string dataString, string user, DateTime data, string textoMotivo,
            DownloadContentType contentType, bool guardarPedido, bool carimboConsulta)
            => GetReport(TiposEnsino.Regular, fkAluno, fkMatricula, tipo, idTurma, incluirMotivo, anoLectivo, tipoOrgaoGestao, nomeImpressao, nomeMod, localidadeEscola, dataString, user, data, textoMotivo, guardarPedido, carimboConsulta);

        public byte[] GetReportEnsinoProfissional(int fkAluno, int fkMatricula, InovarDal.Tipo tipo, int idTurma, bool incluirMotivo, int anoLectivo, string tipoOrgaoGestao,
            string nomeImpressao, string nomeMod, string localidadeEscola, string dataString, string user, DateTime data, string textoMotivo,
            DownloadContentType contentType, bool guardarPedido, bool carimboConsulta)
            => GetReport(TiposEnsino.Profissional, fkAluno, fkMatricula, tipo, idTurma, incluirMotivo, anoLectivo, tipoOrgaoGestao, nomeImpressao, nomeMod, localidadeEscola, dataString, user, data, textoMotivo, guardarPedido, carimboConsulta);

        /// <summary>Reprints a filed request from its saved values.</summary>
        public byte[] GetReportWithValues(Relatorios.Alunos.EB020.Formula formula, DownloadContentType contentType, bool carimboConsulta, Relatorios.Alunos.EB020.PedidoConsulta pedido)
            => PedidosConsultaService.Imprimir(formula, carimboConsulta, pedido);

        /// <summary>Fills the request from the student's data; guardarPedido files it on the portal (the printed copy then carries the portal stamp when carimboConsulta).</summary>
        private byte[] GetReport(TiposEnsino tipoEnsino, int fkAluno, int fkMatricula, InovarDal.Tipo tipo, int idTurma, bool incluirMotivo, int anoLectivo, string tipoOrgaoGestao,
            string nomeImpressao, string nomeMod, string localidadeEscola, string dataString, string user, DateTime data, string textoMotivo, bool guardarPedido, bool carimboConsulta)
        {
            // Common fields come first and the type name next, so the formula is complete before
            // Guardar serialises it.
            var formula = PedidosConsultaService.Preencher(new Relatorios.Alunos.EB020.Formula(), tipoEnsino, fkAluno, idTurma, anoLectivo, incluirMotivo, textoMotivo, nomeMod,
                tipoOrgaoGestao, nomeImpressao, localidadeEscola, dataString, user, data);
            formula.TipoRequerimento = Sql.Scalar(BdItem.basico, "SELECT Designacao FROM TipoRequerimento WHERE Pk_TipoRequerimento = @p0", (int)tipo) as string ?? "";
            Relatorios.Alunos.EB020.PedidoConsulta pedido = null;
            if (guardarPedido)
            {
                // Filed before printing; the row is then read back because Guardar returns only
                // the new id, and the stamp must show the stored date and e-mail.
                var id = PedidosConsultaService.Guardar(fkMatricula, fkAluno, (int)tipo, tipoEnsino, user, data, formula);
                var guardado = PedidosConsultaService.GetPedidoConsulta(id);
                // The stored date prints as day-month-year with 24-hour time.
                pedido = new Relatorios.Alunos.EB020.PedidoConsulta(guardado.Data.ToString("dd-MM-yyyy HH:mm"), guardado.EmailEE);
            }
            // With guardarPedido false pedido stays null, so no stamp prints even when
            // carimboConsulta is set.
            return PedidosConsultaService.Imprimir(formula, carimboConsulta, pedido);
        }
    }

    /// <summary>Prints the requests to drop subjects (S08) and lists an enrolment's subjects.</summary>
    public partial class S08
    {
        /// <summary>The subjects of an enrolment (columns Disciplinas and Turma).</summary>
        public DataTable GetDisciplinas(int matriculaId)
        {
            // Fk_Ano is fetched only to build the class name and is dropped before returning,
            // leaving the Disciplinas and Turma columns that GetReport reads.
            var tabela = Sql.Q(BdItem.basico,
                "SELECT d.Designacao AS Disciplinas, t.Designacao AS Turma, t.Fk_Ano FROM MatriculaDisciplina md " +
                "JOIN Disciplina d ON d.Pk_Disciplina = md.Fk_Disciplina JOIN Matricula m ON m.Pk_Matricula = md.Fk_Matricula JOIN Turma t ON t.Pk_Turma = m.Fk_Turma " +
                "WHERE md.Fk_Matricula = @p0 ORDER BY d.Designacao", matriculaId);
            // Clears the read-only flag so the loop below can overwrite Turma in place, whatever
            // the query set on the column.
            tabela.Columns["Turma"].ReadOnly = false;
            // Each row's Turma becomes the abbreviated year name followed by the class
            // designation.
            foreach (DataRow r in tabela.Rows) r["Turma"] = $"{NomeAnoEscolarService.GetNomeAnoAbreviadoTurma(Convert.ToInt32(r["Fk_Ano"]))} {r["Turma"]}";
            tabela.Columns.Remove("Fk_Ano");
            return tabela;
        }

        /// <summary>Prints a request to drop the subjects in dt (columns Disciplinas and Turma); guardarPedido files it on the portal.</summary>
        public byte[] GetReport(DataTable dt, bool incluirMotivo, int fkMatricula, string nomeMod, int fkAluno, int anoLectivo, string nomeImpressao, string tipoOrgaoGestao,
            string localidadeEscola, string dataString, string user, DateTime data, string textoMotivo, bool guardarPedido, bool carimboConsulta)
        {
            // The class comes from the enrolment; when the enrolment has no row, 0 is passed on as
            // the class id.
            var idTurma = Sql.Scalar(BdItem.basico, "SELECT Fk_Turma FROM Matricula WHERE Pk_Matricula = @p0", fkMatricula);
            var formula = PedidosConsultaService.Preencher(new Relatorios.Alunos.SEC008_RequerimentoV2.Formula(), TiposEnsino.Regular, fkAluno, idTurma == null ? 0 : Convert.ToInt32(idTurma),
                anoLectivo, incluirMotivo, textoMotivo, nomeMod, tipoOrgaoGestao, nomeImpressao, localidadeEscola, dataString, user, data);
            // Each row of dt becomes one printed line; a table lacking the Disciplinas or Turma
            // column gives empty text instead of an error.
            foreach (DataRow row in dt.Rows)
            {
                formula.Disciplinas.Add(new Relatorios.Alunos.SEC008_RequerimentoV2.Formula.Disciplina
                {
                    Disciplinas = dt.Columns.Contains("Disciplinas") ? Convert.ToString(row["Disciplinas"]) : "",
                    Turma = dt.Columns.Contains("Turma") ? Convert.ToString(row["Turma"]) : "",
                });
            }
            Relatorios.Alunos.EB020.PedidoConsulta pedido = null;
            if (guardarPedido)
            {
                // Always filed as the drop-subjects type, whatever dt holds.
                var id = PedidosConsultaService.Guardar(fkMatricula, fkAluno, (int)InovarDal.Tipo.DisciplinasESolicitacoesParaExcluir, TiposEnsino.Regular, user, data, formula);
                var guardado = PedidosConsultaService.GetPedidoConsulta(id);
                pedido = new Relatorios.Alunos.EB020.PedidoConsulta(guardado.Data.ToString("dd-MM-yyyy HH:mm"), guardado.EmailEE);
            }
            // With guardarPedido false pedido stays null, so carimboConsulta alone adds no stamp.
            return PedidosConsultaService.Imprimir(formula, carimboConsulta, pedido);
        }

        /// <summary>Reprints a filed request from its saved values.</summary>
        public byte[] GetReportWithValues(Relatorios.Alunos.SEC008_RequerimentoV2.Formula formula, bool carimboConsulta, Relatorios.Alunos.EB020.PedidoConsulta pedido)
            => PedidosConsultaService.Imprimir(formula, carimboConsulta, pedido);
    }
}
