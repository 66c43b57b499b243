using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;
using InovarServices.DALDTOs;

namespace InovarDal.DALENSINOBASICO
{
    public static partial class Tables
    {
        public const string Curso = "Curso";
    }

    /// <summary>A course of the basic database: its level (NivelEnsino), decree, years offered and kind.</summary>
    public partial class Curso
    {
        public partial struct Columns
        {
            public const string Codigo_Interno = "Codigo_Interno", DecretoLei = "DecretoLei", CursoOficial = "CursoOficial";
        }

        public string Abreviatura => GetColumnValue<string>("Abreviatura");
        public string DecretoLei => GetColumnValue<string>(Columns.DecretoLei);
        public int Fk_NivelEnsino => GetColumnValue<int>("Fk_NivelEnsino");
        public int AnoLectivoInicio => GetColumnValue<int>("AnoLectivoInicio");
        public int AnoLectivoFim => GetColumnValue<int>("AnoLectivoFim");
        public int Codigo_Interno => GetColumnValue<int>(Columns.Codigo_Interno);
    }
}

namespace InovarServices.DALDTOs
{
    public partial class DTOCursos
    {
        public DTOCursos() { }

        public DTOCursos(int idCurso, string nome, string abreviatura, string decretoLei, int fk_NivelEnsino, string nivelEnsino, string portaria, bool vocacional,
            string codigoNivelEnsino, int numeroAnos, bool cef, bool secundario, int anoLectivoInicio, int anoLectivoFim, int ordem, int codigo_Interno, bool cursoOficial)
        {
            IdCurso = idCurso; Nome = nome; Abreviatura = abreviatura; DecretoLei = decretoLei; FK_NivelEnsino = fk_NivelEnsino; NivelEnsino = nivelEnsino;
            Portaria = portaria; Vocacional = vocacional; CodigoNivelEnsino = codigoNivelEnsino; NumeroAnos = numeroAnos; CEF = cef; Secundario = secundario;
            AnoLectivoInicio = anoLectivoInicio; AnoLectivoFim = anoLectivoFim; Ordem = ordem; Codigo_Interno = codigo_Interno; CursoOficial = cursoOficial;
        }

        public string Abreviatura { get; set; }
        public string DecretoLei { get; set; }
        public string Portaria { get; set; }
        /// <summary>The teaching level's name and code (NivelEnsino).</summary>
        public string NivelEnsino { get; set; }
        public string CodigoNivelEnsino { get; set; }
        public bool Vocacional { get; set; }
        public bool CEF { get; set; }
        /// <summary>The years the course lasts.</summary>
        public int NumeroAnos { get; set; }
        /// <summary>The first and last school years the course is offered in (0 for no end).</summary>
        public int AnoLectivoInicio { get; set; }
        public int AnoLectivoFim { get; set; }
        public int Ordem { get; set; }
        public int Codigo_Interno { get; set; }
        public bool CursoOficial { get; set; }

        /// <summary>The condition of a course offered in the school year @p0.</summary>
        internal const string EmCurso = "c.AnoLectivoInicio <= @p0 AND (c.AnoLectivoFim = 0 OR c.AnoLectivoFim >= @p0)";

        /// <summary>
        /// The basic database's courses that meet the condition (on the school year @p0, the secondary levels' keys @p1 and the other
        /// values from @p2), in order, with their teaching level (NivelEnsino of the Ident database).
        /// </summary>
        internal static List<DTOCursos> Lista(string condicao, int anoLectivo, params object[] valores)
        {
            var niveis = Sql.Q(BdItem.Ident, "SELECT Pk_NivelEnsino, Designacao, Codigo FROM NivelEnsino").Rows.Cast<DataRow>()
                .ToDictionary(r => Convert.ToInt32(r["Pk_NivelEnsino"]), r => (Designacao: r["Designacao"] as string ?? "", Codigo: r["Codigo"] as string ?? ""));
            var secundarios = niveis.Where(n => n.Value.Codigo == "Secundario").Select(n => n.Key).ToArray();
            return Sql.Q(BdItem.basico, "SELECT c.* FROM Curso c WHERE " + condicao + " ORDER BY c.Ordem, c.Nome", new object[] { anoLectivo, secundarios }.Concat(valores).ToArray())
                .Rows.Cast<DataRow>().Select(r =>
                {
                    var nivel = niveis.TryGetValue(Convert.ToInt32(r["Fk_NivelEnsino"]), out var n) ? n : (Designacao: "", Codigo: "");
                    return new DTOCursos(Convert.ToInt32(r["Pk_Curso"]), r["Nome"] as string ?? "", r["Abreviatura"] as string ?? "", r["DecretoLei"] as string ?? "",
                        Convert.ToInt32(r["Fk_NivelEnsino"]), nivel.Designacao, r["Portaria"] as string ?? "", (bool)r["Vocacional"], nivel.Codigo, Convert.ToInt32(r["NumeroAnos"]),
                        (bool)r["CEF"], nivel.Codigo == "Secundario", Convert.ToInt32(r["AnoLectivoInicio"]), Convert.ToInt32(r["AnoLectivoFim"]), Convert.ToInt32(r["Ordem"]),
                        Convert.ToInt32(r["Codigo_Interno"]), Convert.ToInt32(r["CursoOficial"]) != 0);
                }).ToList();
        }
    }

    /// <summary>A subject of a course's curriculum (CursoDisciplina): its option group and whether it is active.</summary>
    public partial class DTODisciplinasCurriculo
    {
        public int Pk_Disciplina { get; set; }
        public string Disciplina { get; set; }
        public int FK_GrupoOpcaoDisciplinar { get; set; }
        public bool Activo { get; set; }
    }

}

namespace InovarServices.EnsinoBasico
{
    public partial class CurriculosServiceNovoLayout
    {
        /// <summary>
        /// The courses with their teaching level: the basic ones, the vocational ones (both levels) and the secondary ones as asked;
        /// activos only those offered in the school year.
        /// </summary>
        /// <param name="idEscola">The basic database serves one school.</param>
        public List<DTOCursos> DaListaNivelEnsinoECursos(int idEscola, bool activos, bool vocacionais, bool secundario, int anoLectivo) =>
            DTOCursos.Lista("(NOT @p2 OR " + DTOCursos.EmCurso + ") AND CASE WHEN c.Vocacional THEN @p3 WHEN c.Fk_NivelEnsino = ANY(@p1) THEN @p4 ELSE true END",
                anoLectivo, activos, vocacionais, secundario);
    }

    public partial class CurriculosService
    {
        /// <summary>The subjects of the course's curriculum, in order.</summary>
        public List<DTODisciplinasCurriculo> DaListaDisciplinasDoCurriculo(int idCurso)
        {
            return Sql.Q(BdItem.basico,
                "SELECT d.Pk_Disciplina, d.Designacao, m.Fk_GrupoOpcaoDisciplinar, m.Activo FROM CursoDisciplina m JOIN Disciplina d ON d.Pk_Disciplina = m.Fk_Disciplina " +
                "WHERE m.Fk_Curso = @p0 ORDER BY d.Ordem, d.Designacao", idCurso)
                .Rows.Cast<DataRow>().Select(r => new DTODisciplinasCurriculo
                {
                    Pk_Disciplina = Convert.ToInt32(r["Pk_Disciplina"]),
                    Disciplina = r["Designacao"] as string ?? "",
                    FK_GrupoOpcaoDisciplinar = Convert.ToInt32(r["Fk_GrupoOpcaoDisciplinar"]),
                    Activo = (bool)r["Activo"],
                }).ToList();
        }
    }

    public partial class MatriculaService
    {
        /// <summary>The student's latest basic-database enrolment; 0 when none.</summary>
        public int GetPKMatricula(int idAluno) =>
            Convert.ToInt32(Sql.Scalar(BdItem.basico, "SELECT Pk_Matricula FROM Matricula WHERE Fk_Aluno = @p0 ORDER BY AnoLectivo DESC, Pk_Matricula DESC LIMIT 1", idAluno) ?? 0);
    }
}

namespace InovarServices.EnsinoSecundario
{
    public partial class CurriculosService
    {
        /// <summary>The active subjects of the secondary course's curriculum (CursoDisciplina) with their type.</summary>
        public List<DTODisciplinasSecundarioOferta> DaListaDisciplinasSecundario(int idCurso)
        {
            return Sql.Q(BdItem.basico,
                "SELECT m.Fk_Disciplina, d.Designacao, m.Fk_TipoDisciplina FROM CursoDisciplina m JOIN Disciplina d ON d.Pk_Disciplina = m.Fk_Disciplina " +
                "WHERE m.Fk_Curso = @p0 AND m.Activo ORDER BY d.Ordem, d.Designacao", idCurso)
                .Rows.Cast<DataRow>().Select(r => new DTODisciplinasSecundarioOferta
                {
                    IdCurso = idCurso,
                    IdDisciplina = Convert.ToInt32(r["Fk_Disciplina"]),
                    Disciplina = r["Designacao"] as string ?? "",
                    fk_tipodisciplina = Convert.ToInt32(r["Fk_TipoDisciplina"]),
                }).ToList();
        }

        /// <summary>The course of the enrolment's class.</summary>
        public InovarDal.DALENSINOBASICO.Curso DaCursoDaMatricula(int idMatricula) => new InovarDal.DALENSINOBASICO.Curso(
            Convert.ToInt32(Sql.Scalar(BdItem.basico, "SELECT t.Fk_Curso FROM Matricula m JOIN Turma t ON t.Pk_Turma = m.Fk_Turma WHERE m.Pk_Matricula = @p0", idMatricula) ?? 0));
    }
}

namespace InovarServices.Consulta
{
    public partial class RenovaMatriculaService
    {
        /// <summary>
        /// The school's own offer (OfertaMatriculasElectronicas of no course) for the grade the student goes on to, the next one when
        /// transita: the subjects offered for that grade or for every grade (AnoEscolar 0).
        /// </summary>
        public List<DTODisciplinasOferta> GetListaAreaCurricular(int anoLectivo, int ano, bool transita) => Lista(
            "SELECT o.Fk_Disciplina, d.Designacao FROM OfertaMatriculasElectronicas o JOIN Disciplina d ON d.Pk_Disciplina = o.Fk_Disciplina " +
            "WHERE o.AnoLectivo = @p0 AND o.Fk_Curso = 0 AND o.AnoEscolar IN (0, @p1) ORDER BY d.Ordem, d.Designacao", anoLectivo, transita ? ano + 1 : ano);

        /// <summary>The complementary offer of the school grade (OfertaComplementar); apenasActivas leaves out those the school no longer offers.</summary>
        public List<DTODisciplinasOferta> GetListaOfertaComplementar(int anoLectivo, int ano, bool apenasActivas) => Lista(
            "SELECT o.Fk_Disciplina, d.Designacao FROM OfertaComplementar o JOIN Disciplina d ON d.Pk_Disciplina = o.Fk_Disciplina " +
            "WHERE o.AnoLectivo = @p0 AND o.AnoEscolar = @p1 AND (o.Activo OR NOT @p2) ORDER BY d.Ordem, d.Designacao", anoLectivo, ano, apenasActivas);

        private static List<DTODisciplinasOferta> Lista(string sql, params object[] valores) => Sql.Q(BdItem.basico, sql, valores).Rows.Cast<DataRow>()
            .Select(r => new DTODisciplinasOferta { IdDisciplina = Convert.ToInt32(r["Fk_Disciplina"]), Disciplina = r["Designacao"] as string ?? "", Oferta = true }).ToList();
    }

    public partial class RenovaMatricula10anoService
    {
        /// <summary>
        /// The secondary course of the student's qualification record the school year continues: the course of its latest marks
        /// up to that year, when it is still offered then; null when there is none.
        /// </summary>
        public DTOCursos GetCursoSecundarioAtivoDasHabilitacoesAtivo(int idAluno, int anoLectivo)
        {
            var idCurso = Sql.Scalar(BdItem.basico,
                "SELECT Fk_Curso FROM ClassificacaoSecundario WHERE Fk_Aluno = @p0 AND AnoLectivo <= @p1 AND Fk_Curso > 0 ORDER BY AnoLectivo DESC LIMIT 1", idAluno, anoLectivo);
            return idCurso == null ? null : DTOCursos.Lista(DTOCursos.EmCurso + " AND c.Pk_Curso = @p2", anoLectivo, idCurso).FirstOrDefault();
        }
    }
}

namespace ConsultaAlunos.Controllers.ConsultaAlunosController
{
    /// <summary>The courses a student may enrol in for a school year, by kind.</summary>
    public partial class CurriculoHelper
    {
        /// <summary>The vocational school's courses that start in the school year.</summary>
        public List<DTOCursos> GetListaCursosProfissional(int anoLectivo)
        {
            return Sql.Q(BdItem.profissional, "SELECT Pk_Curso, Designacao, AnoInicio, AnoFim FROM Curso WHERE AnoInicio = @p0 ORDER BY Designacao", anoLectivo)
                .Rows.Cast<DataRow>().Select(r => new DTOCursos
                {
                    IdCurso = Convert.ToInt32(r["Pk_Curso"]),
                    Nome = r["Designacao"] as string ?? "",
                    AnoLectivoInicio = Convert.ToInt32(r["AnoInicio"]),
                    AnoLectivoFim = Convert.ToInt32(r["AnoFim"]),
                    Secundario = true,
                }).ToList();
        }

        public List<DTOCursos> GetListaCursosVocacional(int anoLectivo) => DTOCursos.Lista(DTOCursos.EmCurso + " AND c.Vocacional", anoLectivo);

        public List<DTOCursos> GetListaCursosCEF(int anoLectivo) => DTOCursos.Lista(DTOCursos.EmCurso + " AND c.CEF", anoLectivo);
    }

    public static partial class CursoArtisticoHelper
    {
        /// <summary>Whether the class's course is of articulated artistic teaching (Curso.ArtisticoArticulado).</summary>
        public static bool EArtisticoArticuladoByIdTurma(int idTurma) => Convert.ToBoolean(Sql.Scalar(BdItem.basico,
            "SELECT count(*) > 0 FROM Turma t JOIN Curso c ON c.Pk_Curso = t.Fk_Curso WHERE t.Pk_Turma = @p0 AND c.ArtisticoArticulado", idTurma));
    }
}
