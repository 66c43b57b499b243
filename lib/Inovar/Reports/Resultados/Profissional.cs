/*
 * Lookups and one print for the vocational school. AnoLectivo is an active-record row whose built
 * schema declares only the key and the year; the term dates, the active term and the publishing
 * flags are read from the loaded row by column name. Each service method runs one query or record
 * load keyed by a class or guardian id, and turns a missing row into "" or an empty list.
 * ImprimeP051I fills a report header from the student and school records, adds the grades query
 * and then the observations query as sources, and renders the report to PDF.
 */
using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;
using InovarMais.Reporting;
using InovarServices.DALDTOs;

namespace InovarProfissionalDAL.DAL
{
    /// <summary>A school year of the vocational school: its terms' dates.</summary>
    public partial class AnoLectivo : SubSonic.ActiveRecord<AnoLectivo>
    {
        public AnoLectivo() { }
        /// <summary>
        /// Loads the row whose key equals keyId.
        /// </summary>
        public AnoLectivo(object keyId) { LoadByKey(keyId); }
        public AnoLectivo(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Built once when the type is initialised, and returned by GetSchema for every instance.
        /// </summary>
        public static readonly SubSonic.TableSchema.Table Schema = BuildSchema();
        public override SubSonic.TableSchema.Table GetSchema() => Schema;

        private static SubSonic.TableSchema.Table BuildSchema()
        {
            // Only the key and Ano are declared here; the properties below that use literal names
            // read columns outside this schema.
            var table = new SubSonic.TableSchema.Table("AnoLectivo", DB.Provider);
            table.AddColumn(Columns.Pk_AnoLectivo, DbType.Int32, true, true);
            table.AddColumn(Columns.Ano, DbType.Int32);
            return table;
        }

        public struct Columns
        {
            /// <summary>
            /// BuildSchema and the Ano property both use these constants, so a rename here moves
            /// both.
            /// </summary>
            public const string Pk_AnoLectivo = "Pk_AnoLectivo", Ano = "Ano";
        }

        public int Ano => GetColumnValue<int>(Columns.Ano);
        /// <summary>
        /// Term bounds are read by literal column name, not through Columns.
        /// </summary>
        public DateTime P1DataInicio => GetColumnValue<DateTime>("P1DataInicio");
        public DateTime P2DataInicio => GetColumnValue<DateTime>("P2DataInicio");
        public DateTime P3DataInicio => GetColumnValue<DateTime>("P3DataInicio");
        public DateTime P1DataFim => GetColumnValue<DateTime>("P1DataFim");
        public DateTime P2DataFim => GetColumnValue<DateTime>("P2DataFim");
        public DateTime P3DataFim => GetColumnValue<DateTime>("P3DataFim");
        /// <summary>The term under way (1-3).</summary>
        public int PeriodoActivo => GetColumnValue<int>("PeriodoActivo");
        /// <summary>The school publishes the term's marks on the portal.</summary>
        public bool PublicarNotas1P => GetColumnValue<bool>("PublicarNotas1P");
        public bool PublicarNotas2P => GetColumnValue<bool>("PublicarNotas2P");
        public bool PublicarNotas3P => GetColumnValue<bool>("PublicarNotas3P");
    }

    public partial class TurmaService
    {
        /// <summary>The class's name; its year shown as 1.º/2.º/3.º when anoCurricular123, else as 10.º/11.º/12.º.</summary>
        public string DaNomeDaTurma(int idTurma, bool anoCurricular123)
        {
            var turma = new Turma(idTurma);
            // Years stored as 14 to 16 are renumbered and others are kept. With anoCurricular123,
            // 15 becomes 15-13 = 2; without it, 15 becomes 15-4 = 11.
            var ano = turma.Fk_Ano >= 14 && turma.Fk_Ano <= 16 ? turma.Fk_Ano - (anoCurricular123 ? 13 : 4) : turma.Fk_Ano;
            // A year of 0 or below leaves only the designation, and a null designation gives "".
            return ano > 0 ? $"{ano}.º {turma.Designacao}" : turma.Designacao ?? "";
        }

        /// <summary>The first and last school years of the class's course, e.g. "2023/2026".</summary>
        public string DaAnoInicioFimCurso(int idTurma)
        {
            var rows = Sql.Q(BdItem.profissional, "SELECT c.AnoInicio, c.AnoFim FROM Curso c JOIN Turma t ON t.Fk_Curso = c.Pk_Curso WHERE t.Pk_Turma = @p0", idTurma);
            // No matching class or course gives ""; otherwise the first row's two years are joined
            // by a slash.
            return rows.Rows.Count == 0 ? "" : $"{rows.Rows[0]["AnoInicio"]}/{rows.Rows[0]["AnoFim"]}";
        }

        /// <summary>The class director (none or one).</summary>
        public List<DTODirectorTurma> DaDadosDirectorTurma(int idTurma)
        {
            // An id of 0 means the class has no director, so the list stays empty; otherwise it
            // gets one entry, named from the Ident Professor record.
            var id = InovarServices.GLOBAL_.TurmaService.GetIdDirectorTurma(AppItem.Clt, idTurma);
            var lista = new List<DTODirectorTurma>();
            if (id != 0) lista.Add(new DTODirectorTurma { PK_Professor = id, Nome = new InovarDal.DALIDENT.Professor(id).Nome });
            return lista;
        }
    }

    public partial class CursoService
    {
        /// <summary>
        /// Gives the designation of the class's course; a missing row or a non-string value gives
        /// "".
        /// </summary>
        public string DaNomeCursoPelaTurma(int idTurma) =>
            Sql.Scalar(BdItem.profissional, "SELECT c.Designacao FROM Curso c JOIN Turma t ON t.Fk_Curso = c.Pk_Curso WHERE t.Pk_Turma = @p0", idTurma) as string ?? "";
    }

    public partial class MatriculaService
    {
        /// <summary>
        /// The guardian (EncarregadoEducacao of the Ident database) as the vocational prints list it, by position:
        /// 0 kinship id, 1 name, 3 postal code id, 7 phone, 8 mobile, 10 e-mail, 20 address; empty when unknown.
        /// </summary>
        public List<string> DaDadosEncarregadoEducacao(int idEncarregado)
        {
            var rows = Sql.Q(BdItem.Ident, "SELECT Fk_Parentesco, Nome, Fk_CodigoPostal, Telefone, Telemovel, Email, Residencia FROM EncarregadoEducacao WHERE Pk_EncarregadoEducacao = @p0", idEncarregado);
            var lista = new List<string>();
            // An unknown guardian gives an empty list, not 21 blanks, so callers must check Count
            // before indexing.
            if (rows.Rows.Count == 0) return lista;
            var r = rows.Rows[0];
            // Fills slots 0 to 20 with "" first, so the positions not set below (2, 4 to 6, 9, 11
            // to 19) read as empty text.
            lista.AddRange(Enumerable.Repeat("", 21));
            // Convert.ToString turns a null key into "" as well.
            lista[0] = Convert.ToString(r["Fk_Parentesco"]);
            lista[1] = r["Nome"] as string ?? "";
            lista[3] = Convert.ToString(r["Fk_CodigoPostal"]);
            lista[7] = r["Telefone"] as string ?? "";
            lista[8] = r["Telemovel"] as string ?? "";
            lista[10] = r["Email"] as string ?? "";
            lista[20] = r["Residencia"] as string ?? "";
            return lista;
        }
    }
}

namespace InovarServices.Profissional
{
    /// <summary>The formats a print can be delivered in.</summary>
    /// <summary>The vocational interim report (P051).</summary>
    public partial class P051
    {
        /// <summary>
        /// The student's module grades dated in the interval, by subject, and the interim observations stored under the period key
        /// (SinteseAluno.Periodo, "PERI#n" or "SEME#id"), as a PDF.
        /// </summary>
        public byte[] ImprimeP051I(int turmaId, int matriculaId, int fkEscola, int alunoId, DateTime inicio, DateTime fim, bool ordemNaturalModulos, bool anoCurricular123,
            string numeroProcessoImpresso, string periodoBD, string areaDisciplinar, string anoLetivo, string designacaoPeriodo, string orientador, string nomeRelatorio,
            DownloadContentType tipo, int anoLectivo, bool alterarN8305, bool imprimirQuadroEND)
        {
            var aluno = new InovarDal.DALIDENT.IdentAluno(alunoId);
            // Sets the header values. A non-empty printed process number replaces the stored one,
            // the area is shown as Turma, and the school appears by its print name.
            var relatorio = new RelatorioBase(nomeRelatorio, new
            {
                NomeAluno = aluno.Nome,
                NumProcesso = string.IsNullOrEmpty(numeroProcessoImpresso) ? aluno.NumeroProcesso.ToString() : numeroProcessoImpresso,
                Turma = areaDisciplinar,
                AnoLetivo = anoLetivo,
                Periodo = designacaoPeriodo,
                Assinatura = orientador,
                Escola = new InovarDal.DALIDENT.Escola(fkEscola).NomeImpressao,
            });
            // Selects the enrolment's grades dated from inicio to fim inclusive, grouped by
            // subject order and then name. Within a subject they follow module number when
            // ordemNaturalModulos is set, else grade date. Only the ORDER BY column is spliced
            // into the text; all values are parameters.
            relatorio.AddSource(Sql.Q(BdItem.profissional,
                "SELECT d.Designacao AS Disciplina, m.Numero AS Modulo, m.Designacao AS NomeModulo, a.Nota, a.Data FROM ModuloAvaliacao a " +
                "JOIN Modulo m ON m.Pk_Modulo = a.Fk_Modulo JOIN Disciplina d ON d.Pk_Disciplina = m.Fk_Disciplina " +
                "WHERE a.Fk_Matricula = @p0 AND a.Data BETWEEN @p1 AND @p2 ORDER BY d.Ordem, d.Designacao, " + (ordemNaturalModulos ? "m.Numero" : "a.Data"),
                matriculaId, inicio, fim));
            // Added after the grades: the observations stored for the enrolment with periodoBD as
            // the period key and flagged Intercalar.
            relatorio.AddSource(Sql.Q(BdItem.profissional, "SELECT Observacoes FROM SinteseAluno WHERE Fk_Matricula = @p0 AND Periodo = @p1 AND Intercalar", matriculaId, periodoBD));
            return relatorio.ToPDF();
        }
    }
}
