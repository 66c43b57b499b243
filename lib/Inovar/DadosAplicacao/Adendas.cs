using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using InovarDal.IdentOrmModel;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using InovarServices.DALDTOs;
using InovarServices.Enumeracoes;

namespace InovarMais.Core.Extensions
{
    public static partial class DateExt
    {
        /// <summary>The date and time as dd/MM/yyyy HH:mm:ss.</summary>
        public static string To_ddmmyyyyhhmmss(this DateTime date) => date.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
    }
}

namespace InovarDal.DataStructRegular
{
    public partial class ConfigTurmaSumario
    {
        /// <summary>The class's teachers add addenda (homework, work plans) to lesson summaries, shown to the students.</summary>
        public bool SumariosAdendas { get; set; }
    }
}

namespace InovarDal.IdentOrmModel
{
    /// <summary>An addendum a teacher adds to a lesson summary (Ident database) for the students of the summary's class.</summary>
    public partial class SumarioAdenda
    {
        public int Id { get; set; }
        /// <summary>The summary, in the database of the application (Aplicacao).</summary>
        public int IdSumario { get; set; }
        /// <summary>The application (AppItem) whose database holds the summary: Crs regular, Clt vocational.</summary>
        public int Aplicacao { get; set; }
        /// <summary>1 homework, 2 work plan.</summary>
        public int Tipo { get; set; }
        public string Descricao { get; set; }
        /// <summary>The students may answer it.</summary>
        public bool ComResolucao { get; set; }
        /// <summary>The date by which the students should have read (and answered) it.</summary>
        public DateTime DataLimiteConsulta { get; set; }
    }

    /// <summary>A student's reading of an addendum: when, and whether its conversation is closed; the conversation's messages hang from it.</summary>
    public partial class SumarioAdendaConsulta
    {
        public int Id { get; set; }
        public int IdSumarioAdenda { get; set; }
        public int IdAluno { get; set; }
        public int IdMatricula { get; set; }
        /// <summary>When the student first read it; null while not yet read.</summary>
        public DateTime? Data { get; set; }
        public bool MensagensEncerradas { get; set; }
    }

    /// <summary>Rows of the Ident database's model tables: the table is the class's name, the columns its properties.</summary>
    public static partial class IdentDataConnection
    {
        public static T GetByID<T>(int id) where T : new() => Ler<T>("Id = @p0", id).FirstOrDefault();

        /// <summary>The first row the condition (comparisons of the row's properties with values, joined by &amp;&amp; and ||) keeps; null when none.</summary>
        public static T FirstOrDefault<T>(Expression<Func<T, bool>> condicao) where T : new()
        {
            var valores = new List<object>();
            var where = ParaSql(condicao.Body, valores);
            return Ler<T>(where + " ORDER BY Id LIMIT 1", valores.ToArray()).FirstOrDefault();
        }

        private static List<T> Ler<T>(string where, params object[] valores) where T : new() =>
            Sql.Q(BdItem.Ident, "SELECT * FROM " + typeof(T).Name + " WHERE " + where, valores).ToTypedList<T>();

        private static readonly Dictionary<ExpressionType, string> Operadores = new Dictionary<ExpressionType, string>
        {
            [ExpressionType.AndAlso] = "AND", [ExpressionType.OrElse] = "OR", [ExpressionType.Equal] = "=", [ExpressionType.NotEqual] = "<>",
            [ExpressionType.LessThan] = "<", [ExpressionType.LessThanOrEqual] = "<=", [ExpressionType.GreaterThan] = ">", [ExpressionType.GreaterThanOrEqual] = ">=",
        };

        /// <summary>The condition as SQL: the row's properties become columns, anything else a parameter of its value.</summary>
        private static string ParaSql(Expression e, List<object> valores)
        {
            if (e is BinaryExpression b && Operadores.TryGetValue(b.NodeType, out var op))
                return "(" + ParaSql(b.Left, valores) + " " + op + " " + ParaSql(b.Right, valores) + ")";
            if (e is UnaryExpression u && u.NodeType == ExpressionType.Convert)
                return ParaSql(u.Operand, valores);
            if (e is MemberExpression m && m.Expression is ParameterExpression)
                return m.Member.Name;
            valores.Add(Expression.Lambda(e).Compile().DynamicInvoke());
            return "@p" + (valores.Count - 1);
        }
    }
}

namespace InovarServices.DALDTOs
{
    /// <summary>An uploaded file: its content, name and caption.</summary>
    public partial class Ficheiro
    {
        public string ID { get; set; }
        public byte[] File { get; set; }
        public string Nome { get; set; }
        public string Legenda { get; set; }
    }

    /// <summary>A discipline of a student's class with addenda, and how many of those the student hasn't read.</summary>
    public partial class DisciplinaAdendas
    {
        public int IdDisciplina { get; set; }
        public string Disciplina { get; set; }
        public int NumAdendas { get; set; }
    }

    /// <summary>A file attached to a lesson summary.</summary>
    public partial class AnexoSumario
    {
        public int IdAnexo { get; set; }
        public string Nome { get; set; }
        public string Descricao { get; set; }
    }

    /// <summary>A message of the conversation between a student and the teacher about an addendum.</summary>
    public partial class AdendaMensagem
    {
        public AdendaMensagem(int id, string texto, DateTime data, bool doAluno, List<AdendaMensagemAnexo> anexos)
        {
            Id = id; Texto = texto; Data = data; DoAluno = doAluno; Anexos = anexos ?? new List<AdendaMensagemAnexo>();
        }

        public int Id { get; set; }
        public string Texto { get; set; }
        public DateTime Data { get; set; }
        /// <summary>Written by the student; else by the teacher.</summary>
        public bool DoAluno { get; set; }
        public List<AdendaMensagemAnexo> Anexos { get; set; }
    }

    /// <summary>A file attached to an addendum message (ContentBytes is filled only when saving).</summary>
    public partial class AdendaMensagemAnexo
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public byte[] ContentBytes { get; set; }
    }
}

namespace InovarServices
{
    /// <summary>Each application's class extra data: the vocational database's for Clt and ConsultaAlunos (the app a vocational student's agenda sends through), the recurrent one's for InovarRecorrente, else the regular one's.</summary>
    public static partial class DadosExtraTurmaFactory
    {
        public static IDadosExtraTurmaService GetService(AppItem app) =>
            app == AppItem.Clt || app == AppItem.ConsultaAlunos ? new DadosExtraTurmaProfissionalService() : app == AppItem.InovarRecorrente ? new DadosExtraTurmaRecorrenteService() : new DadosExtraTurmaService();
    }

    /// <summary>The addenda of lesson summaries as a student sees them: by discipline of the student's class, their files, and the student's reading.</summary>
    public static partial class AdendaConsultaService
    {
        /// <summary>The application whose database holds a teaching type's summaries.</summary>
        private static AppItem App(TiposEnsino tipo) => tipo == TiposEnsino.Profissional ? AppItem.Clt : AppItem.Crs;

        /// <summary>The summaries of the enrolment's class (in one discipline when disciplinaId is given), with their discipline.</summary>
        private static DataTable SumariosDaTurma(int idMatricula, TiposEnsino tipo, int? disciplinaId = null) =>
            Sql.Q(BasesDados.De(tipo),
                "SELECT s.Pk_Sumario, s.Fk_Disciplina, d.Designacao FROM Sumario s JOIN Matricula m ON m.Fk_Turma = s.Fk_Turma " +
                "JOIN Disciplina d ON d.Pk_Disciplina = s.Fk_Disciplina WHERE m.Pk_Matricula = @p0 AND (@p1::int IS NULL OR s.Fk_Disciplina = @p1)",
                idMatricula, disciplinaId);

        private static List<SumarioAdenda> AdendasDe(TiposEnsino tipo, int[] idsSumario) =>
            Sql.Q(BdItem.Ident, "SELECT * FROM SumarioAdenda WHERE Aplicacao = @p0 AND IdSumario = ANY(@p1) ORDER BY Id", (int)App(tipo), idsSumario).ToTypedList<SumarioAdenda>();

        /// <summary>The disciplines of the enrolment's class that have addenda, by name, each with the number the student hasn't read yet.</summary>
        public static List<DisciplinaAdendas> GetListaDeDisciplinasAlunos(int idMatricula, TiposEnsino tipo, int idAluno)
        {
            var sumarios = SumariosDaTurma(idMatricula, tipo).Rows.Cast<DataRow>().ToList();
            var adendas = AdendasDe(tipo, sumarios.Select(r => Convert.ToInt32(r["Pk_Sumario"])).ToArray());
            var lidas = new HashSet<int>(Sql.Q(BdItem.Ident, "SELECT IdSumarioAdenda FROM SumarioAdendaConsulta WHERE IdAluno = @p0 AND Data IS NOT NULL", idAluno)
                .Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["IdSumarioAdenda"])));
            return sumarios.Where(r => adendas.Any(a => a.IdSumario == Convert.ToInt32(r["Pk_Sumario"])))
                .GroupBy(r => new { Id = Convert.ToInt32(r["Fk_Disciplina"]), Nome = r["Designacao"] as string ?? "" })
                .Select(g => new DisciplinaAdendas
                {
                    IdDisciplina = g.Key.Id,
                    Disciplina = g.Key.Nome,
                    NumAdendas = adendas.Count(a => !lidas.Contains(a.Id) && g.Any(r => Convert.ToInt32(r["Pk_Sumario"]) == a.IdSumario)),
                })
                .OrderBy(d => d.Disciplina).ToList();
        }

        /// <summary>The addenda of the enrolment's class's summaries in the discipline.</summary>
        public static List<SumarioAdenda> GetAdendasDoAluno(int idMatricula, int idDisciplina, TiposEnsino tipo) =>
            AdendasDe(tipo, SumariosDaTurma(idMatricula, tipo, idDisciplina).Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["Pk_Sumario"])).ToArray());

        /// <summary>The files attached to a summary.</summary>
        public static List<AnexoSumario> GetAnexos(int idSumario, TiposEnsino tipo) =>
            Sql.Q(BasesDados.De(tipo), "SELECT Pk_SumarioAnexo AS IdAnexo, Nome, Descricao FROM SumarioAnexo WHERE Fk_Sumario = @p0 ORDER BY Pk_SumarioAnexo", idSumario).ToTypedList<AnexoSumario>();

        /// <summary>The content of a file attached to a regular summary.</summary>
        public static byte[] GetAnexoAlunos(int idAnexo) => Sql.Scalar(BdItem.basico, "SELECT Ficheiro FROM SumarioAnexo WHERE Pk_SumarioAnexo = @p0", idAnexo) as byte[];

        /// <summary>The content of a file attached to a vocational summary.</summary>
        public static byte[] GetAnexoProfissional(int idAnexo) => Sql.Scalar(BdItem.profissional, "SELECT Ficheiro FROM SumarioAnexo WHERE Pk_SumarioAnexo = @p0", idAnexo) as byte[];

        /// <summary>The date of the lesson the addendum's summary is of.</summary>
        public static DateTime GetDataDaAdenda(int idSumario, AppItem app) =>
            Convert.ToDateTime(Sql.Scalar(app == AppItem.Clt ? BdItem.profissional : BdItem.basico, "SELECT Data FROM Sumario WHERE Pk_Sumario = @p0", idSumario));

        /// <summary>When the student first read the addendum; null when not yet.</summary>
        public static DateTime? AlunoJaConsultouData(int idAdenda, int idAluno) =>
            Sql.Scalar(BdItem.Ident, "SELECT Data FROM SumarioAdendaConsulta WHERE IdSumarioAdenda = @p0 AND IdAluno = @p1", idAdenda, idAluno) as DateTime?;

        /// <summary>Records that the student read the addendum (the first time's date stays) and the teacher's messages in it as read.</summary>
        public static void MarcaAdendaComoConsultada(int idAdenda, int idAluno, int idMatricula)
        {
            var id = AdendaMensagensService.Consulta(idAdenda, idAluno, idMatricula);
            Sql.Execute(BdItem.Ident, "UPDATE SumarioAdendaConsulta SET Data = COALESCE(Data, now()) WHERE Id = @p0", id);
            Sql.Execute(BdItem.Ident, "UPDATE SumarioAdendaMensagem SET Lida = true WHERE IdSumarioAdendaConsulta = @p0 AND NOT DoAluno", id);
        }
    }

    /// <summary>The conversation between a student and the teacher about an addendum, kept on the student's reading of it.</summary>
    public static partial class AdendaMensagensService
    {
        /// <summary>The id of the student's reading of the addendum, made (unread) when there is none.</summary>
        internal static int Consulta(int idAdenda, int idAluno, int idMatricula)
        {
            var id = Sql.Scalar(BdItem.Ident, "SELECT Id FROM SumarioAdendaConsulta WHERE IdSumarioAdenda = @p0 AND IdAluno = @p1", idAdenda, idAluno)
                ?? Sql.Scalar(BdItem.Ident, "INSERT INTO SumarioAdendaConsulta (IdSumarioAdenda, IdAluno, IdMatricula, MensagensEncerradas) VALUES (@p0, @p1, @p2, false) RETURNING Id", idAdenda, idAluno, idMatricula);
            return Convert.ToInt32(id);
        }

        /// <summary>Adds a message (and its files) to the student's conversation on the addendum.</summary>
        /// <param name="porLer">The message stays unread by the one it is for until they open it; false stores it as read.</param>
        public static void AddMensagem(int idAluno, int idAdenda, AdendaMensagem mensagem, bool porLer)
        {
            var idConsulta = Consulta(idAdenda, idAluno, 0);
            var idMensagem = Sql.Scalar(BdItem.Ident, "INSERT INTO SumarioAdendaMensagem (IdSumarioAdendaConsulta, Texto, Data, DoAluno, Lida) VALUES (@p0, @p1, @p2, @p3, @p4) RETURNING Id",
                idConsulta, mensagem.Texto ?? "", mensagem.Data, mensagem.DoAluno, !porLer);
            foreach (var anexo in mensagem.Anexos)
                Sql.Execute(BdItem.Ident, "INSERT INTO SumarioAdendaMensagemAnexo (IdSumarioAdendaMensagem, Nome, Conteudo) VALUES (@p0, @p1, @p2)", idMensagem, anexo.Nome, anexo.ContentBytes);
        }

        /// <summary>The messages of the student's conversation on the addendum, oldest first, with their files' names.</summary>
        public static List<AdendaMensagem> GetMensagens(int idAluno, int idAdenda)
        {
            var mensagens = Sql.Q(BdItem.Ident, "SELECT m.Id, m.Texto, m.Data, m.DoAluno FROM SumarioAdendaMensagem m JOIN SumarioAdendaConsulta c ON c.Id = m.IdSumarioAdendaConsulta " +
                "WHERE c.IdAluno = @p0 AND c.IdSumarioAdenda = @p1 ORDER BY m.Data, m.Id", idAluno, idAdenda).Rows.Cast<DataRow>()
                .Select(r => new AdendaMensagem(Convert.ToInt32(r["Id"]), r["Texto"] as string ?? "", Convert.ToDateTime(r["Data"]), (bool)r["DoAluno"], null)).ToList();
            foreach (var m in mensagens)
                m.Anexos = Sql.Q(BdItem.Ident, "SELECT Id, Nome FROM SumarioAdendaMensagemAnexo WHERE IdSumarioAdendaMensagem = @p0 ORDER BY Id", m.Id).ToTypedList<AdendaMensagemAnexo>();
            return mensagens;
        }

        /// <summary>The content of a file attached to a message.</summary>
        public static byte[] GetAnexo(int idAnexo) => Sql.Scalar(BdItem.Ident, "SELECT Conteudo FROM SumarioAdendaMensagemAnexo WHERE Id = @p0", idAnexo) as byte[];

        /// <summary>Whether the conversation has messages its reader hasn't read: the teacher's when paraAluno, else the student's.</summary>
        public static bool TemMensagensPorLer(bool paraAluno, int idConsulta) =>
            Sql.Scalar(BdItem.Ident, "SELECT 1 FROM SumarioAdendaMensagem WHERE IdSumarioAdendaConsulta = @p0 AND DoAluno = @p1 AND NOT Lida LIMIT 1", idConsulta, !paraAluno) != null;
    }
}

namespace InovarServices.Consulta
{
    public partial class MatriculaService
    {
        /// <summary>The class of an enrolment of the teaching type; 0 when there is none.</summary>
        public static int GetIdTurma(int idMatricula, TiposEnsino tipo) =>
            Convert.ToInt32(Sql.Scalar(BasesDados.De(tipo), "SELECT Fk_Turma FROM Matricula WHERE Pk_Matricula = @p0", idMatricula));
    }
}

namespace InovarServices.EnsinoBasico
{
    public partial class MatriculaService
    {
        /// <summary>The student of a regular enrolment; 0 when there is none.</summary>
        public int DaIDAlunoDaMatricula(int idMatricula) => new InovarDal.DALENSINOBASICO.Matricula(idMatricula).Fk_Aluno;
    }
}

namespace InovarProfissionalDAL.DAL
{
    public partial class MatriculaService
    {
        /// <summary>The student of a vocational enrolment; 0 when there is none.</summary>
        public int GetIDAlunoPelaMatricula(int idMatricula) => new Matricula(idMatricula).Fk_Aluno;
    }
}
