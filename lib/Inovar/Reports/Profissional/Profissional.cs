using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;
using InovarDal.IdentOrmModel;
using InovarProfissionalDAL.DALDTOs;
using InovarServices.Enumeracoes;

namespace InovarProfissionalDAL
{
    /// <summary>A person of the vocational school, loaded from the Ident database.</summary>
    public partial class Entidade
    {
        public int Id { get; private set; }
        public string Nome { get; private set; }
        public int NumeroProcesso { get; private set; }

        /// <summary>Loads the student (IdentAluno); nothing changes when there is none.</summary>
        public void LoadAluno(int idAluno)
        {
            var rows = Sql.Q(BdItem.Ident, "SELECT Pk_IdentAluno, Nome, NumeroProcesso FROM IdentAluno WHERE Pk_IdentAluno = @p0", idAluno);
            if (rows.Rows.Count == 0) return;
            Id = idAluno;
            Nome = rows.Rows[0]["Nome"] as string ?? "";
            NumeroProcesso = rows.Rows[0]["NumeroProcesso"] is DBNull ? 0 : Convert.ToInt32(rows.Rows[0]["NumeroProcesso"]);
        }
    }
}

namespace InovarProfissionalDAL.DALDTOs
{
    /// <summary>A subject of a vocational class and the hours planned for it.</summary>
    public partial class DTODisciplinasTurma
    {
        public int IdDisciplina { get; set; }
        public string Disciplina { get; set; }
        public string Abreviatura { get; set; }
        /// <summary>Lesson units planned for the class (TurmaDisciplina.Tempos).</summary>
        public int Tempos { get; set; }
        /// <summary>The planned units in hours, at the lesson length given.</summary>
        public double Horas { get; set; }
    }
}

namespace InovarServices.DALDTOs
{
    public partial class DTODirectorTurma
    {
        /// <summary>The weekday the director sees guardians, as text.</summary>
        public string DiaAtendimentoTexto { get; set; }
        public string HoraAtendimento { get; set; }
    }
}

namespace InovarProfissionalDAL.DAL
{
    public partial class TurmaService
    {
        /// <summary>
        /// The class's subjects (TurmaDisciplina) in order, with their planned hours at minutosTempo minutes a unit;
        /// incluirSemTempos also lists subjects with no units planned.
        /// </summary>
        public List<DTODisciplinasTurma> DaListaDisciplinasTurma(int idTurma, double minutosTempo, bool incluirSemTempos)
        {
            return Sql.Q(BdItem.profissional,
                "SELECT d.Pk_Disciplina, d.Designacao, d.Abreviatura, td.Tempos FROM TurmaDisciplina td JOIN Disciplina d ON d.Pk_Disciplina = td.Fk_Disciplina " +
                "WHERE td.Fk_Turma = @p0 AND (@p1 OR td.Tempos > 0) ORDER BY d.Ordem, d.Designacao", idTurma, incluirSemTempos)
                .Rows.Cast<DataRow>().Select(r => new DTODisciplinasTurma
                {
                    IdDisciplina = Convert.ToInt32(r["Pk_Disciplina"]),
                    Disciplina = r["Designacao"] as string ?? "",
                    Abreviatura = r["Abreviatura"] as string ?? "",
                    Tempos = Convert.ToInt32(r["Tempos"]),
                    Horas = Convert.ToInt32(r["Tempos"]) * minutosTempo / 60d,
                }).ToList();
        }
    }
}

namespace InovarServices.GLOBAL_.Profissional
{
    /// <summary>Curricular year and course of a vocational class.</summary>
    public partial class DadosAnoTurma
    {
        public int IdTurma { get; set; }
        /// <summary>The school year (NomeAnoEscolar: 14 to 16 for the vocational 10.º to 12.º).</summary>
        public int IdAno { get; set; }
        public int IdCurso { get; set; }
        /// <summary>The year's name: "1.º ano" (curricular) or "10.º ano".</summary>
        public string NomeAno { get; set; }
    }

    public static partial class ProfisionalService
    {
        /// <summary>The class's year and course; idAno other than 0 replaces the class's year; anoCurricular names it 1.º to 3.º.</summary>
        public static DadosAnoTurma GetDadosAnosNomeEscolarTurma(int idTurma, int idAno, bool anoCurricular)
        {
            var rows = Sql.Q(BdItem.profissional, "SELECT Fk_Ano, Fk_Curso FROM Turma WHERE Pk_Turma = @p0", idTurma);
            var dados = new DadosAnoTurma { IdTurma = idTurma, IdAno = idAno, NomeAno = "" };
            if (rows.Rows.Count == 0) return dados;
            if (idAno == 0) dados.IdAno = Convert.ToInt32(rows.Rows[0]["Fk_Ano"]);
            dados.IdCurso = Convert.ToInt32(rows.Rows[0]["Fk_Curso"]);
            var ano = dados.IdAno >= 14 && dados.IdAno <= 16 ? dados.IdAno - (anoCurricular ? 13 : 4) : dados.IdAno;
            dados.NomeAno = ano > 0 ? $"{ano}.º ano" : "";
            return dados;
        }
    }
}

namespace InovarServices.Semestres
{
    public static partial class MomentosAvaliacaoHelper
    {
        /// <summary>
        /// The moment's start and the end of its stretch: the day before the class's next non-interim moment starts,
        /// else the moment's own end. The vocational apps (Clt, AnoLetivo) read the class from the vocational database.
        /// </summary>
        public static Tuple<DateTime, DateTime> GetInicioMomentoAtivoFimProximo(OrganizacaoPeriodo periodo, int idTurma, AppItem app)
        {
            var proximo = PeriodosDaTurma(idTurma, app)
                .Where(x => !x.Intercalar && x.Inicio > periodo.Inicio).OrderBy(x => x.Inicio).FirstOrDefault();
            return Tuple.Create(periodo.Inicio, proximo != null ? proximo.Inicio.AddDays(-1) : periodo.Fim);
        }
    }
}

namespace InovarServices.Profissional
{
    public partial class P051
    {
        /// <summary>What the vocational term summary (P51) prints.</summary>
        public partial class P051_Dados
        {
            /// <summary>One row a subject: Disciplina, Horas, Modulos (done in the window, "number - grade"), Media, Sintese.</summary>
            public DataTable Sinteses { get; set; } = new DataTable("Sinteses");
            /// <summary>The qualitative parameters (Parametro, Avaliacao) of the period.</summary>
            public DataTable Parametros { get; set; } = new DataTable("Parametros");
            /// <summary>The class council's observations on the student for the period.</summary>
            public string Observacoes { get; set; } = "";
        }

        /// <summary>Parameter kinds of ParametroAvaliacao: qualitative appraisal, or global evaluation grade.</summary>
        internal const int ParametroQualitativo = 1, ParametroGlobal = 2;

        /// <summary>
        /// The summary of a classic term (key "PERI#n"): the student's module grades dated between inicio and fim by subject,
        /// and, as asked, the subject syntheses, the qualitative parameters and the observations stored for the term.
        /// </summary>
        public P051_Dados GetDados(int turmaId, int escolaId, int alunoId, int matriculaId, int periodo, DateTime inicio, DateTime fim, bool ordemNaturalModulos,
            bool arredondaMedias, List<DTODisciplinasTurma> disciplinas, double minutosTempo, bool mostraHoras, bool anoCurricular123, bool incluirSinteses,
            bool intercalar, bool incluirParametros, bool incluirObservacoes, string areaDisciplinar, bool apenasModulosConcluidos, int anoCurricularId)
        {
            return Ler<P051_Dados>(turmaId, matriculaId, "PERI#" + periodo, inicio, fim, ordemNaturalModulos, arredondaMedias, disciplinas, mostraHoras,
                incluirSinteses, intercalar, incluirParametros, incluirObservacoes, areaDisciplinar, apenasModulosConcluidos, anoCurricularId);
        }

        /// <summary>The global evaluation parameters of the course and year with the student's grade in the period (a term, or a moment id under semesters).</summary>
        public List<global::Relatorios.Alunos.ParametroAvaliacao.Formula> GetAvaliacaoGlobal(int matriculaId, int turmaId, int anoCurricularId, int cursoId, bool intercalar, int periodo)
        {
            var chave = (Semestres.MomentosAvaliacaoHelper.PeriodosDaTurma(turmaId, AppItem.Clt).Any() ? "SEME#" : "PERI#") + periodo;
            return Parametros(matriculaId, ParametroGlobal, cursoId, anoCurricularId, chave, intercalar).Rows.Cast<DataRow>()
                .Select(r => new global::Relatorios.Alunos.ParametroAvaliacao.Formula { Parametro = r["Parametro"] as string ?? "", Nota = r["Avaliacao"] as string ?? "" }).ToList();
        }

        /// <summary>The parameters of a kind for the course and year (0 in the parameter: any) with the student's grade under the period key.</summary>
        internal static DataTable Parametros(int matriculaId, int tipo, int cursoId, int anoId, string chave, bool intercalar) =>
            Sql.Q(BdItem.profissional,
                "SELECT p.Descricao AS \"Parametro\", COALESCE(NULLIF(n.NotaDescritiva, ''), n.Nota, '') AS \"Avaliacao\" FROM ParametroAvaliacao p " +
                "LEFT JOIN ParametroAvaliacaoNota n ON n.Fk_ParametroAvaliacao = p.Pk_ParametroAvaliacao AND n.Fk_Matricula = @p0 AND n.Periodo = @p4 AND n.Intercalar = @p5 " +
                "WHERE p.Tipo = @p1 AND p.Fk_Curso IN (0, @p2) AND p.Fk_Ano IN (0, @p3) ORDER BY p.Ordem, p.Descricao",
                matriculaId, tipo, cursoId, anoId, chave, intercalar);

        /// <summary>Fills the print's data for one period key; shared by the classic and the semester P051.</summary>
        internal static T Ler<T>(int turmaId, int matriculaId, string chave, DateTime inicio, DateTime fim, bool ordemNaturalModulos, bool arredondaMedias,
            List<DTODisciplinasTurma> disciplinas, bool mostraHoras, bool incluirSinteses, bool intercalar, bool incluirParametros, bool incluirObservacoes,
            string areaDisciplinar, bool apenasModulosConcluidos, int anoCurricularId) where T : P051_Dados, new()
        {
            var dados = new T();
            var tabela = dados.Sinteses;
            tabela.Columns.Add("Disciplina");
            tabela.Columns.Add("Horas");
            tabela.Columns.Add("Modulos");
            tabela.Columns.Add("Media");
            tabela.Columns.Add("Sintese");

            var notas = Sql.Q(BdItem.profissional,
                "SELECT m.Fk_Disciplina, m.Numero, a.Nota FROM ModuloAvaliacao a JOIN Modulo m ON m.Pk_Modulo = a.Fk_Modulo " +
                "WHERE a.Fk_Matricula = @p0 AND a.Data BETWEEN @p1 AND @p2 ORDER BY " + (ordemNaturalModulos ? "m.Numero" : "a.Data, m.Numero"),
                matriculaId, inicio, fim).Rows.Cast<DataRow>().ToList();
            var sinteses = incluirSinteses
                ? Sql.Q(BdItem.profissional, "SELECT Fk_Disciplina, Sintese FROM SinteseDisciplina WHERE Fk_Matricula = @p0 AND Periodo = @p1 AND Intercalar = @p2", matriculaId, chave, intercalar)
                    .Rows.Cast<DataRow>().ToList()
                : new List<DataRow>();

            foreach (var d in disciplinas.Where(x => string.IsNullOrEmpty(areaDisciplinar) || x.Disciplina == areaDisciplinar || x.Abreviatura == areaDisciplinar))
            {
                var modulos = notas.Where(r => Convert.ToInt32(r["Fk_Disciplina"]) == d.IdDisciplina)
                    .Select(r => new { Numero = Convert.ToInt32(r["Numero"]), Nota = r["Nota"] as string ?? "", Valor = Numero(r["Nota"] as string) })
                    .Where(m => !apenasModulosConcluidos || m.Valor >= 9.5).ToList();
                var valores = modulos.Where(m => m.Valor.HasValue).Select(m => m.Valor.Value).ToList();
                var media = valores.Count == 0 ? "" : arredondaMedias ? Math.Round(valores.Average(), MidpointRounding.AwayFromZero).ToString() : valores.Average().ToString("0.0");
                tabela.Rows.Add(d.Disciplina, mostraHoras ? d.Horas.ToString("0.#") : "", string.Join("; ", modulos.Select(m => $"M{m.Numero} - {m.Nota}")), media,
                    sinteses.Where(r => Convert.ToInt32(r["Fk_Disciplina"]) == d.IdDisciplina).Select(r => r["Sintese"] as string).FirstOrDefault() ?? "");
            }

            var dadosTurma = GLOBAL_.Profissional.ProfisionalService.GetDadosAnosNomeEscolarTurma(turmaId, anoCurricularId, false);
            if (incluirParametros)
                dados.Parametros = Parametros(matriculaId, ParametroQualitativo, dadosTurma.IdCurso, dadosTurma.IdAno, chave, intercalar);
            if (incluirObservacoes)
                dados.Observacoes = Sql.Scalar(BdItem.profissional, "SELECT Observacoes FROM SinteseAluno WHERE Fk_Matricula = @p0 AND Periodo = @p1 AND Intercalar = @p2",
                    matriculaId, chave, intercalar) as string ?? "";
            return dados;
        }

        private static double? Numero(string nota) =>
            double.TryParse((nota ?? "").Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : (double?)null;
    }
}

namespace InovarServices.SemestresProfissional
{
    /// <summary>The vocational term summary (P51) of a class evaluated by semesters.</summary>
    public static partial class P051
    {
        public partial class P051_Dados : Profissional.P051.P051_Dados { }

        /// <summary>
        /// The summary of one moment (key "SEME#id"): the student's module grades dated between inicio and fim by subject,
        /// and, as asked, the subject syntheses, the qualitative parameters and the observations stored for the moment.
        /// </summary>
        public static P051_Dados GetDados(int turmaId, int escolaId, int alunoId, int matriculaId, DateTime inicio, DateTime fim, bool ordemNaturalModulos,
            bool arredondaMedias, List<DTODisciplinasTurma> disciplinas, double minutosTempo, bool mostraHoras, bool anoCurricular123, bool incluirSinteses,
            bool intercalar, bool incluirParametros, bool incluirObservacoes, OrganizacaoPeriodo periodo, int anoLectivo, string areaDisciplinar,
            bool apenasModulosConcluidos, int anoCurricularId)
        {
            return Profissional.P051.Ler<P051_Dados>(turmaId, matriculaId, "SEME#" + periodo.Id, inicio, fim, ordemNaturalModulos, arredondaMedias, disciplinas,
                mostraHoras, incluirSinteses, intercalar || periodo.Intercalar, incluirParametros, incluirObservacoes, areaDisciplinar, apenasModulosConcluidos, anoCurricularId);
        }
    }
}

namespace Relatorios.Profissional.P51
{
    /// <summary>The header fields of the vocational term summary.</summary>
    public partial class Construtor
    {
        public string NomeCurso { get; set; }
        public string AnoInicioFim { get; set; }
        public string Turma { get; set; }
        public string AnoLetivoCorrente { get; set; }
        public string Periodo { get; set; }
        public string Observacoes { get; set; }
        public string DiretorTurma { get; set; }
        public string TituloDT { get; set; }
        /// <summary>The model code printed in the footer.</summary>
        public string NomeMod { get; set; }
    }

    /// <summary>What parts of the vocational term summary are shown.</summary>
    public partial class Configuracao
    {
        public bool MostraAssinaturaEE { get; set; }
        public bool MostraAvalQualitativa { get; set; }
        public bool MostraDominio { get; set; }
        public bool MostraNotaDominio { get; set; }
        public bool MostraAvaliacaoGlobal { get; set; }
    }
}

namespace i9.relatorios.consulta
{
    using InovarMais.Reporting;

    /// <summary>The vocational term summary of a student (layout P51).</summary>
    public partial class ClassSummaryReport : RelatorioBase
    {
        public ClassSummaryReport(global::Relatorios.Profissional.P51.Construtor construtor, global::Relatorios.Profissional.P51.Configuracao configuracao)
            : base(nameof(ClassSummaryReport), construtor)
        {
            SetToReport(configuracao);
        }

        /// <summary>The qualitative parameters and their appraisal.</summary>
        public void AddSourceAvaliacaoQualitativaGlobal(DataTable parametros) => AddSource(parametros);

        /// <summary>The global evaluation parameters and their grades.</summary>
        public void AddSourceToAvaliacaoGlobal(List<global::Relatorios.Alunos.ParametroAvaliacao.Formula> formulas) => AddSource(formulas);
    }
}
