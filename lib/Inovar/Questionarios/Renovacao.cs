/*
 * Reads, saves and prints enrolment renewals of the basic school, and logs each submitted renewal
 * with a receipt code and its PDF proof. RenovacaoServiceNew keeps one renewal row per enrolment
 * in the basico database: it updates the row and inserts one only when the update changed nothing.
 * SaveLogSubmissao takes the student's process number, builds the next code by counting earlier
 * logs, then stores a LogRenovacaoMatricula record in the imagens database. GeradorRenovacao
 * re-points older logs to the current renewal so that this count carries on. Print builds a PDF
 * page per student from the saved renewal and the answers to the renewal questionnaire.
 */
using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarDal.QuestionariosCommonObjects;
using InovarMais.Core.Extensions;
using InovarMais.Core.Shared;
using InovarMais.Reporting;
using SubSonic;

namespace InovarDal.DALIMAGENS
{
    /// <summary>A submitted enrolment renewal: its receipt code and the PDF proof handed to the family.</summary>
    public partial class LogRenovacaoMatricula : ActiveRecord<LogRenovacaoMatricula>
    {
        public LogRenovacaoMatricula() { }
        /// <summary>
        /// Fills the record from the row whose key equals keyId, through ActiveRecord's LoadByKey.
        /// </summary>
        public LogRenovacaoMatricula(object keyId) { LoadByKey(keyId); }

        /// <summary>
        /// Built once when the type is initialised and shared by every instance; GetSchema hands
        /// back this same table.
        /// </summary>
        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            var table = new TableSchema.Table("LogRenovacaoMatricula", DB.Provider);
            table.AddColumn(Columns.Pk_LogRenovacaoMatricula, DbType.Int32, true, true);
            table.AddColumn(Columns.Fk_Matricula, DbType.Int32);
            table.AddColumn(Columns.Fk_Renovacao, DbType.Int32);
            table.AddColumn(Columns.Codigo, DbType.String);
            table.AddColumn(Columns.Ficheiro, DbType.Binary);
            table.AddColumn(Columns.CreatedOn, DbType.DateTime);
            return table;
        }

        /// <summary>
        /// The schema and the property accessors below both use these names, so a renamed column
        /// changes in one place only.
        /// </summary>
        public struct Columns
        {
            public const string Pk_LogRenovacaoMatricula = "Pk_LogRenovacaoMatricula", Fk_Matricula = "Fk_Matricula", Fk_Renovacao = "Fk_Renovacao",
                Codigo = "Codigo", Ficheiro = "Ficheiro", CreatedOn = "CreatedOn";
        }

        public int Fk_Matricula { get => GetColumnValue<int>(Columns.Fk_Matricula); set => SetColumnValue(Columns.Fk_Matricula, value); }
        public int Fk_Renovacao { get => GetColumnValue<int>(Columns.Fk_Renovacao); set => SetColumnValue(Columns.Fk_Renovacao, value); }
        public string Codigo { get => GetColumnValue<string>(Columns.Codigo); set => SetColumnValue(Columns.Codigo, value); }
        public byte[] Ficheiro { get => GetColumnValue<byte[]>(Columns.Ficheiro); set => SetColumnValue(Columns.Ficheiro, value); }
        /// <summary>
        /// Has no setter, so the class never assigns it; its value is only read back from a stored
        /// row.
        /// </summary>
        public DateTime CreatedOn => GetColumnValue<DateTime>(Columns.CreatedOn);
    }
}

namespace InovarDal.DataAcessFactorys
{
    /// <summary>The permanent log of errors (table LogPermanente, Ident database).</summary>
    public static partial class LogPermanenteFactory
    {
        /// <summary>
        /// Null arguments are stored as empty strings, and the timestamp comes from the database's
        /// now().
        /// </summary>
        public static void Save(string aplicacao, string texto, string origem) =>
            Sql.Execute(BdItem.Ident, "INSERT INTO LogPermanente (Aplicacao, Texto, Origem, CreatedOn) VALUES (@p0, @p1, @p2, now())", aplicacao ?? "", texto ?? "", origem ?? "");
    }
}

namespace InovarServices.EnsinoBasico
{
    public partial class AlunoService
    {
        /// <summary>The student's process number; 0 when there is no such student.</summary>
        public int DaNumeroPorID_Aluno(int idAluno) => new InovarDal.DALIDENT.IdentAluno(idAluno).NumeroProcesso;

        /// <summary>The student's name.</summary>
        public string ListarNomeAluno(int idAluno) => new InovarDal.DALIDENT.IdentAluno(idAluno).Nome ?? "";
    }

    public partial class TurmaService
    {
        /// <summary>The class's school year (the Ident year of that Ano, or one holding only the Ano when the year is not set up there).</summary>
        public InovarDal.DALIDENT.AnoLectivo Get_AnoLectivo(int idTurma)
        {
            // The class stores only the year number, so the Ident year record is looked up by its
            // Ano column.
            var ano = new InovarDal.DALENSINOBASICO.Turma(idTurma).AnoLectivo;
            var anoLectivo = new InovarDal.DALIDENT.AnoLectivo(InovarDal.DALIDENT.AnoLectivo.Columns.Ano, ano);
            // When no Ident row matches, the unsaved record still carries the year, so callers can
            // read Ano. Nothing is written to the database.
            if (anoLectivo.IsNew) anoLectivo.Ano = ano;
            return anoLectivo;
        }
    }
}

namespace InovarServices.Consulta
{
    /// <summary>The enrolment renewals of the basic school (table RenovacaoMatricula) and the logs of their submission (LogRenovacaoMatricula).</summary>
    public partial class RenovacaoServiceNew
    {
        /// <summary>A renewal as the family fills it in; idRenovacao 0 while none is saved.</summary>
        public partial class Renovacao
        {
            public int idRenovacao { get; set; }
            public int idMatricula { get; set; }
            public int idAluno { get; set; }
            /// <summary>When it was last saved (dd/MM/yyyy HH:mm:ss); empty while none is saved.</summary>
            public string ultimaEdicao { get; set; }
            /// <summary>The family asks for a vocational course.</summary>
            public bool eProfissional { get; set; }
            public bool mudarEscola { get; set; }
            public string escola1 { get; set; }
            public string escola2 { get; set; }
            public string escola3 { get; set; }
            public string escola4 { get; set; }
            public string escola5 { get; set; }
            /// <summary>Moral and religious education: 200 with a confession in emrDesc, 300 none.</summary>
            public int emrStatus { get; set; }
            public string emrDesc { get; set; }
            public string nomeIrmao { get; set; }
            public int idadeIrmao { get; set; }
            public string anoEscolaridadeIrmao { get; set; }
            public string escolaIrmao { get; set; }
            /// <summary>The second foreign language chosen (a Disciplina).</summary>
            public int leii { get; set; }
            /// <summary>The school's own offer chosen (a Disciplina).</summary>
            public int ofertaEscola { get; set; }
            public string observacoes { get; set; }
        }

        /// <summary>
        /// GetRenovacao reads these columns by name, so their order does not matter. Every column
        /// it reads must be listed here, because a DataRow indexer throws on a column the query did
        /// not return.
        /// </summary>
        private const string Colunas = "Pk_RenovacaoMatricula, ModifiedOn, EProfissional, MudarEscola, MudarEscola1, MudarEscola2, MudarEscola3, MudarEscola4, MudarEscola5, " +
            "EMRStatus, EMRDesc, NomeIrmao, IdadeIrmao, AnoEscolaridadeIrmao, NomeEscolaIrmaoFrequenta, Leii, IDAreaCurricular, Observacoes";

        /// <summary>Whether the enrolment is in that class and its year's result is a pass.</summary>
        public bool CheckAlunoPassaDeAno(int idMatricula, int idTurma)
        {
            var m = new InovarDal.DALENSINOBASICO.Matricula(idMatricula);
            // IsNew means no enrolment row was loaded for that id, so a missing enrolment gives
            // false, whatever its class or result.
            return !m.IsNew && m.Fk_Turma == idTurma && m.Transita;
        }

        /// <summary>The subjects whose last final mark (of the last term) is below 3.</summary>
        public List<string> GetDisciplinasReprovado(int idMatricula)
        {
            // Takes only final marks (not Intercalar) from the highest term with any final mark.
            // Marks that do not parse as whole numbers are skipped. For example, marks "2", "3"
            // and "" keep only the subject marked 2. The names stay in the SQL's alphabetical
            // order.
            return Sql.Q(BdItem.basico,
                "SELECT d.NomeExtenso, a.Classificacao FROM AvaliacaoPeriodo a JOIN Disciplina d ON d.Pk_Disciplina = a.Fk_Disciplina " +
                "WHERE a.Fk_Matricula = @p0 AND NOT a.Intercalar AND a.Periodo = (SELECT max(Periodo) FROM AvaliacaoPeriodo WHERE Fk_Matricula = @p0 AND NOT Intercalar) " +
                "ORDER BY d.NomeExtenso", idMatricula)
                .Rows.Cast<DataRow>().Where(r => int.TryParse(r["Classificacao"] as string, out var nota) && nota < 3)
                .Select(r => r["NomeExtenso"] as string ?? "").ToList();
        }

        /// <summary>Whether a renewal of the enrolment is saved.</summary>
        public bool CheckRenovacaoFeita(int idMatricula) =>
            Sql.Scalar(BdItem.basico, "SELECT 1 FROM RenovacaoMatricula WHERE Fk_Matricula = @p0 LIMIT 1", idMatricula) != null;

        /// <summary>The enrolment's saved renewal, or an empty one for its student.</summary>
        public Renovacao GetRenovacao(int idMatricula)
        {
            // The student and an empty ultimaEdicao are set before the lookup, so the early return
            // below still gives a usable empty renewal with idRenovacao 0.
            var renovacao = new Renovacao { idMatricula = idMatricula, idAluno = new InovarDal.DALENSINOBASICO.Matricula(idMatricula).Fk_Aluno, ultimaEdicao = "" };
            // If the enrolment has several rows, the one with the highest key is read.
            var rows = Sql.Q(BdItem.basico, "SELECT " + Colunas + " FROM RenovacaoMatricula WHERE Fk_Matricula = @p0 ORDER BY Pk_RenovacaoMatricula DESC LIMIT 1", idMatricula);
            if (rows.Rows.Count == 0) return renovacao;
            var r = rows.Rows[0];
            // Turns DBNull, and any value that is not a string, into "".
            string Texto(string coluna) => r[coluna] as string ?? "";
            renovacao.idRenovacao = Convert.ToInt32(r["Pk_RenovacaoMatricula"]);
            renovacao.ultimaEdicao = r["ModifiedOn"] is DateTime editado ? editado.To_ddmmyyyyhhmmss() : "";
            renovacao.eProfissional = r["EProfissional"] is bool profissional && profissional;
            renovacao.mudarEscola = r["MudarEscola"] is bool mudar && mudar;
            renovacao.escola1 = Texto("MudarEscola1");
            renovacao.escola2 = Texto("MudarEscola2");
            renovacao.escola3 = Texto("MudarEscola3");
            renovacao.escola4 = Texto("MudarEscola4");
            renovacao.escola5 = Texto("MudarEscola5");
            // The pattern match gives 0 for DBNull and for any value not boxed as an int. The same
            // holds for idadeIrmao, leii and ofertaEscola below.
            renovacao.emrStatus = r["EMRStatus"] is int emr ? emr : 0;
            renovacao.emrDesc = Texto("EMRDesc");
            renovacao.nomeIrmao = Texto("NomeIrmao");
            renovacao.idadeIrmao = r["IdadeIrmao"] is int idade ? idade : 0;
            renovacao.anoEscolaridadeIrmao = Texto("AnoEscolaridadeIrmao");
            renovacao.escolaIrmao = Texto("NomeEscolaIrmaoFrequenta");
            renovacao.leii = r["Leii"] is int leii ? leii : 0;
            renovacao.ofertaEscola = r["IDAreaCurricular"] is int oferta ? oferta : 0;
            renovacao.observacoes = Texto("Observacoes");
            return renovacao;
        }

        /// <summary>Saves the renewal of the student's enrolment (a new one, or over the one saved), recording who saved it from where.</summary>
        public void SaveRenovacao(Renovacao r, string autor)
        {
            // Refuses to write a renewal whose enrolment belongs to a different student, and
            // throws before anything is stored.
            if (new InovarDal.DALENSINOBASICO.Matricula(r.idMatricula).Fk_Aluno != r.idAluno)
                throw new InvalidOperationException("A matrícula " + r.idMatricula + " não é do aluno " + r.idAluno + ".");
            // Position i is bound to @pi, so index 0 is the enrolment and 17 the author. Both
            // statements share this array, so they must keep the same positions. Only null strings
            // become "", because the other values are ints or bools.
            var valores = new object[]
            {
                r.idMatricula, r.eProfissional, r.mudarEscola, r.escola1, r.escola2, r.escola3, r.escola4, r.escola5, r.emrStatus, r.emrDesc,
                r.nomeIrmao, r.idadeIrmao, r.anoEscolaridadeIrmao, r.escolaIrmao, r.leii, r.ofertaEscola, r.observacoes, autor,
            }.Select(v => v ?? "").ToArray();
            // Updates every row of the enrolment. Only when no row matched is a new one inserted,
            // and in either case ModifiedOn is set by the database.
            if (Sql.Execute(BdItem.basico,
                    "UPDATE RenovacaoMatricula SET EProfissional = @p1, MudarEscola = @p2, MudarEscola1 = @p3, MudarEscola2 = @p4, MudarEscola3 = @p5, MudarEscola4 = @p6, " +
                    "MudarEscola5 = @p7, EMRStatus = @p8, EMRDesc = @p9, NomeIrmao = @p10, IdadeIrmao = @p11, AnoEscolaridadeIrmao = @p12, NomeEscolaIrmaoFrequenta = @p13, " +
                    "Leii = @p14, IDAreaCurricular = @p15, Observacoes = @p16, ModifiedBy = @p17, ModifiedOn = now() WHERE Fk_Matricula = @p0", valores) == 0)
                Sql.Execute(BdItem.basico,
                    "INSERT INTO RenovacaoMatricula (Fk_Matricula, EProfissional, MudarEscola, MudarEscola1, MudarEscola2, MudarEscola3, MudarEscola4, MudarEscola5, EMRStatus, " +
                    "EMRDesc, NomeIrmao, IdadeIrmao, AnoEscolaridadeIrmao, NomeEscolaIrmaoFrequenta, Leii, IDAreaCurricular, Observacoes, ModifiedBy, ModifiedOn) " +
                    "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17, now())", valores);
        }

        /// <summary>
        /// Counts the logs already stored for this enrolment and renewal pair. The next receipt
        /// code numbers itself from this count.
        /// </summary>
        private static int Submissoes(int idRenovacao, int idMatricula) => Convert.ToInt32(Sql.Scalar(BdItem.imagens,
            "SELECT count(*) FROM LogRenovacaoMatricula WHERE Fk_Matricula = @p0 AND Fk_Renovacao = @p1", idMatricula, idRenovacao));

        /// <summary>The receipt code of the renewal's next submission: student number, enrolment, renewal and submission count, e.g. "1234-56-7-2".</summary>
        public string GetProximoCodigo(int idRenovacao, int idMatricula, int numero) =>
            string.Join("-", numero, idMatricula, idRenovacao, Submissoes(idRenovacao, idMatricula) + 1);

        /// <summary>Logs a submission of the renewal with its PDF proof, under the next receipt code.</summary>
        public void SaveLogSubmissao(int idRenovacao, int idMatricula, byte[] ficheiro)
        {
            // The code is computed before Save, so the count does not yet include this log. The
            // first submission of student 1234, enrolment 56 and renewal 7 gets "1234-56-7-1".
            var numero = new EnsinoBasico.AlunoService().DaNumeroPorID_Aluno(new InovarDal.DALENSINOBASICO.Matricula(idMatricula).Fk_Aluno);
            // A newly built record, so Save stores a new log row; CreatedOn is not set here.
            new InovarDal.DALIMAGENS.LogRenovacaoMatricula
            {
                Fk_Matricula = idMatricula,
                Fk_Renovacao = idRenovacao,
                Codigo = GetProximoCodigo(idRenovacao, idMatricula, numero),
                Ficheiro = ficheiro,
            }.Save();
        }
    }

    /// <summary>Keeps the renewal logs in line with the renewals.</summary>
    public partial class GeradorRenovacao
    {
        /// <summary>Moves the enrolment's submission logs left on an earlier renewal to its current one.</summary>
        public void CorregeParaAluno(int idMatricula)
        {
            // The current renewal is the enrolment's highest-key row. A result of 0 means none is
            // saved, and then there is nothing to move.
            var atual = new RenovacaoServiceNew().GetRenovacao(idMatricula).idRenovacao;
            if (atual == 0) return;
            // After two logs are moved from renewal 5 to renewal 7, Submissoes counts them under
            // 7. If 7 had none, the next code ends in "-3".
            Sql.Execute(BdItem.imagens, "UPDATE LogRenovacaoMatricula SET Fk_Renovacao = @p1 WHERE Fk_Matricula = @p0 AND Fk_Renovacao <> @p1", idMatricula, atual);
        }
    }
}

namespace InovarServices.EnsinoBasico.Impressao
{
    /// <summary>Prints the enrolment renewal (RMAT) of students with their answers to the renewal questionnaire.</summary>
    public partial class RenovacaoMatricula
    {
        public partial class Input
        {
            /// <summary>
            /// Print reads only AlunosId, TurmaId, AnoLetivo and ImpressaoSemDados. The other
            /// fields reach the report only through the Input handed whole to RelatorioBase.
            /// </summary>
            public string Id { get; set; }
            /// <summary>
            /// Each id becomes one page, in list order, and a repeated id prints twice.
            /// </summary>
            public List<int> AlunosId { get; set; } = new List<int>();
            public int TurmaId { get; set; }
            public int AnoLetivo { get; set; }
            public int Nivel { get; set; }
            public bool BoletimNoTitulo { get; set; }
            public string Comentario { get; set; }
            public DownloadContentType ContentType { get; set; }
            public bool MostraAnoSeguinte { get; set; }
            public string TextoRodape { get; set; }
            public string TituloTextoRodape { get; set; }
            public string TituloExtra { get; set; }
            public bool EProfissional { get; set; }
            public bool ImpressaoSemDados { get; set; }
            public bool QuestionariosPaginaSeguinte { get; set; }
            public bool ComConsentimentos { get; set; }
            public bool ComEnquadramento { get; set; }
        }

        /// <summary>A student's page: who, the renewal's choices and the questionnaire answered.</summary>
        public partial class Aluno
        {
            public int Numero { get; set; }
            public string Nome { get; set; }
            public string Turma { get; set; }
            /// <summary>
            /// Null when ImpressaoSemDados is set or the student has no enrolment in the class.
            /// </summary>
            public Consulta.RenovacaoServiceNew.Renovacao Renovacao { get; set; }
            /// <summary>
            /// Null when no active renewal questionnaire fits the student's year level.
            /// </summary>
            public string Questionario { get; set; }
            public List<LinhaQuestionario> Respostas { get; set; } = new List<LinhaQuestionario>();
        }

        public partial class LinhaQuestionario
        {
            public string Seccao { get; set; }
            public string Pergunta { get; set; }
            public string Resposta { get; set; }
        }

        /// <summary>The form as PDF, a page per student of the class; without comRespostas (or with ImpressaoSemDados) the questions print unanswered.</summary>
        public byte[] Print(Input input, bool comRespostas)
        {
            // The report is keyed "RMAT". It receives each student as a separate source and is
            // rendered once at the end.
            var relatorio = new RelatorioBase("RMAT", input);
            var turma = new InovarDal.DALENSINOBASICO.Turma(input.TurmaId);
            var questionarios = new QRenovacaoService();
            foreach (var idAluno in input.AlunosId)
            {
                var ident = new InovarDal.DALIDENT.IdentAluno(idAluno);
                var aluno = new Aluno { Numero = ident.NumeroProcesso, Nome = ident.Nome, Turma = turma.Designacao };
                if (!input.ImpressaoSemDados)
                {
                    // The latest enrolment of the student in the given class, whatever its school
                    // year.
                    var idMatricula = Sql.Scalar(BdItem.basico, "SELECT Pk_Matricula FROM Matricula WHERE Fk_Aluno = @p0 AND Fk_Turma = @p1 ORDER BY Pk_Matricula DESC LIMIT 1", idAluno, input.TurmaId);
                    if (idMatricula != null) aluno.Renovacao = new Consulta.RenovacaoServiceNew().GetRenovacao(Convert.ToInt32(idMatricula));
                }
                // Looked up even with ImpressaoSemDados, so the questions still print, only
                // without answers.
                var questionario = questionarios.GetQuestionarioParaAluno(idAluno, input.AnoLetivo);
                if (questionario != null)
                {
                    aluno.Questionario = questionario.Titulo;
                    // Answers are fetched only when both conditions allow it. Otherwise respostas
                    // stays null and every line prints an empty answer.
                    var respostas = comRespostas && !input.ImpressaoSemDados ? questionarios.GetResposta(questionario.ID, idAluno) : null;
                    // Sections follow their Ordem, and inside each one only active questions
                    // print, by their Ordem.
                    foreach (var seccao in questionario.Seccoes.OrderBy(s => s.Ordem))
                        foreach (var pergunta in seccao.Perguntas.Where(p => p.Ativo).OrderBy(p => p.Ordem))
                        {
                            // A question with no answer stored gives an empty list and so an empty
                            // cell. Several answers are joined, so "A" and "B" print as "A; B".
                            var dadas = respostas != null && respostas.Respostas.TryGetValue(pergunta.ID, out var r) ? r : new List<QResposta>();
                            aluno.Respostas.Add(new LinhaQuestionario { Seccao = seccao.Nome, Pergunta = pergunta.Texto, Resposta = string.Join("; ", dadas.Select(x => x.ValorText)) });
                        }
                }
                // A one-element array per student, so each call adds a single page's data.
                relatorio.AddSource(new[] { aluno });
            }
            return relatorio.ToPDF();
        }
    }
}
