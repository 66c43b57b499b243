using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;
using InovarServices.Enumeracoes;

namespace InovarServices.ModelosDeInstrumentosDeAvaliacao
{
    public static partial class InstrumentosDeAvaliacao
    {
        public partial class NotaAluno
        {
            public int MatriculaId { get; set; }
            public string Nota { get; set; }
        }

        /// <summary>The marking of an instrument: every student's mark.</summary>
        public partial class MarcacaoInstrumento
        {
            public int InstrumentoId { get; set; }
            public List<NotaAluno> Notas { get; set; } = new List<NotaAluno>();
        }

        /// <summary>The marks given in a regular class's assessment (MarcacaoAvaliacao) of that school year; none when the assessment is of another year.</summary>
        public static MarcacaoInstrumento Marcacao(int instrumentoId, int anoLetivo) => new MarcacaoInstrumento
        {
            InstrumentoId = instrumentoId,
            Notas = Sql.Q(BdItem.basico,
                "SELECT n.Fk_Matricula, n.Nota FROM MarcacaoAvaliacaoNota n JOIN MarcacaoAvaliacao i ON i.Pk_MarcacaoAvaliacao = n.Fk_MarcacaoAvaliacao " +
                "JOIN Turma t ON t.Pk_Turma = i.Fk_Turma WHERE i.Pk_MarcacaoAvaliacao = @p0 AND t.AnoLectivo = @p1 ORDER BY n.Fk_Matricula", instrumentoId, anoLetivo)
                .Rows.Cast<DataRow>().Select(r => new NotaAluno { MatriculaId = Convert.ToInt32(r["Fk_Matricula"]), Nota = r["Nota"] as string ?? "" }).ToList(),
        };
    }
}

namespace InovarServices.Consulta
{
    /// <summary>A student's marks in the class's assessments (tests, works: MarcacaoAvaliacao) of each subject.</summary>
    public static partial class InstrumentosCriteriosService
    {
        public partial class Nota
        {
            public int InstrumentoId { get; set; }
            public string Disciplina { get; set; }
            public int Periodo { get; set; }
            public string Instrumento { get; set; }
            public DateTime? Data { get; set; }
            public string Classificacao { get; set; }
        }

        /// <summary>
        /// The enrolment's assessment marks by subject and term (the term the assessment's date falls in, by the school year's term
        /// starts), only of the terms its class publishes.
        /// </summary>
        public static List<Nota> GetNotas(int matriculaId, TiposEnsino tipoEnsino)
        {
            var bd = BasesDados.De(tipoEnsino);
            var turma = Sql.Q(bd, "SELECT t.Pk_Turma, t.AnoLectivo FROM Matricula m JOIN Turma t ON t.Pk_Turma = m.Fk_Turma WHERE m.Pk_Matricula = @p0", matriculaId);
            if (turma.Rows.Count == 0) return new List<Nota>();
            var publica = PublicacaoNotas.Periodos(Convert.ToInt32(turma.Rows[0]["Pk_Turma"]), tipoEnsino);
            var inicios = Sql.Q(bd == BdItem.basico ? BdItem.Ident : bd, "SELECT P2DataInicio, P3DataInicio FROM AnoLectivo WHERE Ano = @p0", turma.Rows[0]["AnoLectivo"]);
            object Inicio(int i) => inicios.Rows.Count == 0 || inicios.Rows[0][i] == DBNull.Value ? (object)DateTime.MaxValue : inicios.Rows[0][i];
            return Sql.Q(bd,
                "SELECT i.Pk_MarcacaoAvaliacao, d.Designacao, i.TipoAvaliacao, i.DataAvaliacao, n.Nota, " +
                "CASE WHEN i.DataAvaliacao >= @p2 THEN 3 WHEN i.DataAvaliacao >= @p1 THEN 2 ELSE 1 END AS Periodo FROM MarcacaoAvaliacaoNota n " +
                "JOIN MarcacaoAvaliacao i ON i.Pk_MarcacaoAvaliacao = n.Fk_MarcacaoAvaliacao JOIN Disciplina d ON d.Pk_Disciplina = i.Fk_Disciplina " +
                "WHERE n.Fk_Matricula = @p0 ORDER BY d.Ordem, d.Designacao, i.DataAvaliacao", matriculaId, Inicio(0), Inicio(1))
                .Rows.Cast<DataRow>().Where(r => publica[Convert.ToInt32(r["Periodo"])])
                .Select(r => new Nota
                {
                    InstrumentoId = Convert.ToInt32(r["Pk_MarcacaoAvaliacao"]),
                    Disciplina = r["Designacao"] as string ?? "",
                    Periodo = Convert.ToInt32(r["Periodo"]),
                    Instrumento = r["TipoAvaliacao"] as string ?? "",
                    Data = r["DataAvaliacao"] as DateTime?,
                    Classificacao = r["Nota"] as string ?? "",
                }).ToList();
        }
    }

    /// <summary>The averages a student's chart compares: the student's, the class's and the school year's, per subject.</summary>
    public partial class NotasAluno
    {
        public partial class Serie
        {
            public List<double> Medias { get; set; } = new List<double>();
        }

        public Serie DadosAluno { get; set; } = new Serie();
        public Serie DadosTurma { get; set; } = new Serie();
        public Serie DadosAno { get; set; } = new Serie();
        public List<string> Disciplinas { get; set; } = new List<string>();
        public List<string> DisciplinasAbreviaturas { get; set; } = new List<string>();
    }

    public partial class EstatisticaLoader
    {
        /// <summary>
        /// The term's numeric final marks (AvaliacaoPeriodo) of each subject the student (by process number) has one in: the
        /// student's, the class's average and the average of the school year's classes of the same year; null when the student has none.
        /// </summary>
        public NotasAluno GetGraficoNotas(int anoLectivo, int processo, int periodo, TiposEnsino tipoEnsino, int turmaId)
        {
            var aluno = Sql.Scalar(BdItem.Ident, "SELECT Pk_IdentAluno FROM IdentAluno WHERE NumeroProcesso = @p0", processo);
            if (aluno == null) return null;
            var rows = Sql.Q(BdItem.basico,
                "WITH n AS (SELECT a.Fk_Disciplina, m.Fk_Aluno, m.Fk_Turma, t.Fk_Ano, replace(a.Classificacao, ',', '.')::numeric AS v FROM AvaliacaoPeriodo a " +
                "JOIN Matricula m ON m.Pk_Matricula = a.Fk_Matricula JOIN Turma t ON t.Pk_Turma = m.Fk_Turma " +
                "WHERE t.AnoLectivo = @p0 AND a.Periodo = @p1 AND NOT a.Intercalar AND a.Classificacao ~ '^[0-9]+([.,][0-9]+)?$') " +
                "SELECT d.Designacao, d.Abreviatura, avg(v) FILTER (WHERE n.Fk_Aluno = @p2) AS Aluno, avg(v) FILTER (WHERE n.Fk_Turma = @p3) AS Turma, " +
                "avg(v) FILTER (WHERE n.Fk_Ano = (SELECT Fk_Ano FROM Turma WHERE Pk_Turma = @p3)) AS Ano FROM n JOIN Disciplina d ON d.Pk_Disciplina = n.Fk_Disciplina " +
                "GROUP BY d.Pk_Disciplina, d.Designacao, d.Abreviatura, d.Ordem HAVING count(*) FILTER (WHERE n.Fk_Aluno = @p2) > 0 ORDER BY d.Ordem, d.Designacao",
                anoLectivo, periodo, Convert.ToInt32(aluno), turmaId);
            if (rows.Rows.Count == 0) return null;
            double Media(object v) => v == DBNull.Value ? 0 : Math.Round(Convert.ToDouble(v), 2);
            var notas = new NotasAluno();
            foreach (DataRow r in rows.Rows)
            {
                notas.Disciplinas.Add(r["Designacao"] as string ?? "");
                notas.DisciplinasAbreviaturas.Add(r["Abreviatura"] as string ?? r["Designacao"] as string ?? "");
                notas.DadosAluno.Medias.Add(Media(r["Aluno"]));
                notas.DadosTurma.Medias.Add(Media(r["Turma"]));
                notas.DadosAno.Medias.Add(Media(r["Ano"]));
            }
            return notas;
        }
    }
}

namespace InovarServices.EnsinoBasico
{
    public partial class MatriculaService
    {
        /// <summary>The enrolment's line (LinhaMatricula) of the subject in that option group; 0 when none.</summary>
        public int DaIDLinhaMatriculaAlunoPelaMatriculaDisciplina(int idMatricula, int idDisciplina, int idGrupoOpcao)
        {
            var pk = Sql.Scalar(BdItem.basico, "SELECT Pk_LinhaMatricula FROM (" + InovarDal.DALENSINOBASICO.LinhaMatricula.Linhas + ") l " +
                "WHERE Fk_Matricula = @p0 AND Fk_Disciplina = @p1 AND Fk_GrupoOpcaoDisciplinar = @p2", idMatricula, idDisciplina, idGrupoOpcao);
            return pk == null ? 0 : Convert.ToInt32(pk);
        }
    }
}

namespace InovarServices.EnsinoBasico.Vocacional
{
    /// <summary>A module of a basic vocational course's subject and the line's mark in it.</summary>
    public partial class DTOModuloNotaVocacional
    {
        public int OrdemModulo { get; set; }
        public string ModuloVocacional { get; set; }
        public string Nota { get; set; }
        public DateTime? DataNota { get; set; }
    }

    public partial class MatriculaService
    {
        /// <summary>The modules of the line's subject with the line's marks in them; soComNota leaves out the modules not yet marked.</summary>
        public List<DTOModuloNotaVocacional> ListarModulosENotasDoAlunoEDisciplina(int idLinhaMatricula, bool soComNota) =>
            Sql.Q(BdItem.basico,
                "SELECT mv.Ordem, mv.Designacao, n.Nota, n.DataNota FROM (" + InovarDal.DALENSINOBASICO.LinhaMatricula.Linhas + ") l JOIN ModuloVocacional mv ON mv.Fk_Disciplina = l.Fk_Disciplina " +
                "LEFT JOIN ModuloVocacionalNota n ON n.Fk_ModuloVocacional = mv.Pk_ModuloVocacional AND n.Fk_LinhaMatricula = l.Pk_LinhaMatricula " +
                "WHERE l.Pk_LinhaMatricula = @p0 AND (NOT @p1 OR n.Pk_ModuloVocacionalNota IS NOT NULL) ORDER BY mv.Ordem", idLinhaMatricula, soComNota)
                .Rows.Cast<DataRow>().Select(r => new DTOModuloNotaVocacional
                {
                    OrdemModulo = Convert.ToInt32(r["Ordem"]), ModuloVocacional = r["Designacao"] as string ?? "", Nota = r["Nota"] as string ?? "", DataNota = r["DataNota"] as DateTime?,
                }).ToList();
    }
}

namespace InovarProfissionalDAL.DALDTOs
{
    /// <summary>A module mark of a student (ModuloAvaliacao row) in the order the school lists modules.</summary>
    public partial class DTOMatriculaDeAlunoEmModulo
    {
        public int Pk_LinhaMatriculaModulo { get; set; }
        public int Ordem { get; set; }
        public string NomeModulo { get; set; }
        public string Nota { get; set; }
        public DateTime? _DataNota_Date { get; set; }
        /// <summary>Marked by equivalence (ModuloAvaliacao.Equivalencia).</summary>
        public bool Nota_PorEquivalencia { get; set; }
        /// <summary>The year the module was marked in, e.g. "1.º ano" or "10.º ano".</summary>
        public string AnoCurricular { get; set; }
    }
}

namespace InovarProfissionalDAL.DAL
{
    using InovarProfissionalDAL.DALDTOs;

    public partial class MatriculaService
    {
        /// <summary>The enrolment's line (LinhaMatricula) of the subject; 0 when none.</summary>
        public int DaIDLinhaMatriculaPelaMatriculaDisciplina(int idMatricula, int idDisciplina)
        {
            var pk = Sql.Scalar(BdItem.profissional, "SELECT Pk_LinhaMatricula FROM LinhaMatricula WHERE Fk_Matricula = @p0 AND Fk_Disciplina = @p1", idMatricula, idDisciplina);
            return pk == null ? 0 : Convert.ToInt32(pk);
        }

        /// <summary>The class subject (offer) a line is in; 0 when none.</summary>
        public int DaIdOfertaCurricularPelaLinhaMatricula(int idLinhaMatricula)
        {
            var pk = Sql.Scalar(BdItem.profissional, "SELECT Fk_OfertaTurno FROM M_LinhaMatricula WHERE Pk_LinhaMatricula = @p0", idLinhaMatricula);
            return pk == null ? 0 : Convert.ToInt32(pk);
        }

        /// <summary>
        /// The student's marks in the subject's modules over all the student's enrolments (every year's class), by module number
        /// (ordemNaturalModulos) or by mark date; the year is named 1.º-3.º (anoCurricular123) or 10.º-12.º.
        /// </summary>
        public List<DTOMatriculaDeAlunoEmModulo> DaModulosMatriculaDisciplinaDosAnosTurmas(int idLinhaMatricula, int idOfertaCurricular, int idAluno, int idDisciplina,
            bool ordemNaturalModulos, bool anoCurricular123)
        {
            var rows = Sql.Q(BdItem.profissional,
                "SELECT a.Pk_ModuloAvaliacao, mo.Numero, mo.Designacao, a.Nota, a.Data, a.Equivalencia, t.Fk_Ano FROM ModuloAvaliacao a JOIN Modulo mo ON mo.Pk_Modulo = a.Fk_Modulo " +
                "JOIN Matricula m ON m.Pk_Matricula = a.Fk_Matricula JOIN Turma t ON t.Pk_Turma = m.Fk_Turma WHERE m.Fk_Aluno = @p0 AND mo.Fk_Disciplina = @p1 " +
                "ORDER BY " + (ordemNaturalModulos ? "mo.Numero, a.Data" : "a.Data NULLS LAST, mo.Numero"), idAluno, idDisciplina);
            return rows.Rows.Cast<DataRow>().Select((r, i) =>
            {
                var ano = Convert.ToInt32(r["Fk_Ano"]);
                ano = ano >= 14 && ano <= 16 ? ano - (anoCurricular123 ? 13 : 4) : ano;
                return new DTOMatriculaDeAlunoEmModulo
                {
                    Pk_LinhaMatriculaModulo = Convert.ToInt32(r["Pk_ModuloAvaliacao"]),
                    Ordem = i + 1,
                    NomeModulo = $"{r["Numero"]} - {r["Designacao"]}",
                    Nota = r["Nota"] as string ?? "",
                    _DataNota_Date = r["Data"] as DateTime?,
                    Nota_PorEquivalencia = (bool)r["Equivalencia"],
                    AnoCurricular = ano > 0 ? $"{ano}.º ano" : "",
                };
            }).ToList();
        }
    }

    public partial class ModuloService
    {
        /// <summary>Of the given module marks, those of workplace-training (FCT) modules.</summary>
        public List<int> GetLinhaMatricModulosFCT(List<int> idsLinhaMatriculaModulo) =>
            Sql.Q(BdItem.profissional, "SELECT a.Pk_ModuloAvaliacao FROM ModuloAvaliacao a JOIN Modulo mo ON mo.Pk_Modulo = a.Fk_Modulo WHERE mo.FCT AND a.Pk_ModuloAvaliacao = ANY(@p0)",
                idsLinhaMatriculaModulo.ToArray()).Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])).ToList();
    }
}
