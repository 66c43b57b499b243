using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;

namespace InovarServices.Profissional
{
    /// <summary>A vocational student's mark in an assessment instrument of a competence domain.</summary>
    public partial class InstrumentoDeAvaliacaoSybenia
    {
        public int IdInstrumento { get; set; }
        public int IdMatricula { get; set; }
        public int IdDominio { get; set; }
        /// <summary>The instrument's name, as the course's criteria name it.</summary>
        public string Descricao { get; set; }
        public DateTime Data { get; set; }
        public string Nota { get; set; }
    }

    /// <summary>A competence domain of a course's assessment criteria.</summary>
    public partial class DominioParaCriterios
    {
        public int Pk_DominiosParaCriteriosProfissional { get; set; }
        public string Designacao { get; set; }
        /// <summary>Common to every subject (else specific to one).</summary>
        public bool Transversal { get; set; }
    }

    public partial class DominiosService
    {
        public List<DominioParaCriterios> GetDominios(int idCurso) =>
            Sql.Q(BdItem.profissional, "SELECT Pk_DominiosParaCriteriosProfissional, Designacao, Transversal FROM DominiosParaCriteriosProfissional WHERE Fk_Curso = @p0 ORDER BY Designacao", idCurso)
                .Rows.Cast<DataRow>().Select(r => new DominioParaCriterios
                {
                    Pk_DominiosParaCriteriosProfissional = Convert.ToInt32(r[0]), Designacao = r["Designacao"] as string ?? "", Transversal = (bool)r["Transversal"],
                }).ToList();
    }
}

namespace InovarServices.Consulta
{
    using InovarServices.Profissional;

    /// <summary>The vocational assessment marks (MarcacaoAvaliacao of a competence domain) of a student, a class or a school year.</summary>
    public partial class TestesLoader
    {
        private const string Sql0 = "SELECT i.Pk_MarcacaoAvaliacao, n.Fk_Matricula, i.Fk_Dominio, i.TipoAvaliacao, i.DataAvaliacao, n.Nota FROM MarcacaoAvaliacaoNota n " +
            "JOIN MarcacaoAvaliacao i ON i.Pk_MarcacaoAvaliacao = n.Fk_MarcacaoAvaliacao JOIN Matricula m ON m.Pk_Matricula = n.Fk_Matricula " +
            "JOIN Turma t ON t.Pk_Turma = m.Fk_Turma WHERE i.Fk_Dominio <> 0 AND i.DataAvaliacao IS NOT NULL AND ";

        public List<InstrumentoDeAvaliacaoSybenia> LoadFromSessionForSybenia(int idMatricula) => Ler("m.Pk_Matricula = @p0", idMatricula);

        public List<InstrumentoDeAvaliacaoSybenia> DaListaTesteSybeniaDaTurma(int idTurma) => Ler("m.Fk_Turma = @p0", idTurma);

        /// <summary>The marks of every class of the same year (curricular year and school year) as the class.</summary>
        public List<InstrumentoDeAvaliacaoSybenia> DaListaTesteSybeniaDoAno(int idTurma) =>
            Ler("(t.Fk_Ano, t.AnoLectivo) = (SELECT Fk_Ano, AnoLectivo FROM Turma WHERE Pk_Turma = @p0)", idTurma);

        private static List<InstrumentoDeAvaliacaoSybenia> Ler(string condicao, int id) =>
            Sql.Q(BdItem.profissional, Sql0 + condicao + " ORDER BY i.DataAvaliacao", id).Rows.Cast<DataRow>().Select(r => new InstrumentoDeAvaliacaoSybenia
            {
                IdInstrumento = Convert.ToInt32(r[0]), IdMatricula = Convert.ToInt32(r["Fk_Matricula"]), IdDominio = Convert.ToInt32(r["Fk_Dominio"]),
                Descricao = r["TipoAvaliacao"] as string ?? "", Data = Convert.ToDateTime(r["DataAvaliacao"]), Nota = r["Nota"] as string,
            }).ToList();
    }
}

namespace InovarDal.IdentOrmModel.CriteriosSemestre
{
    /// <summary>An instrument a criteria domain is assessed with.</summary>
    public partial class InstrumentoCriterio
    {
        public string Instrumento { get; set; }
    }

    /// <summary>A domain of a year's assessment criteria and its instruments.</summary>
    public partial class DominiosCriteriosAvaliacaoSemestres
    {
        public int IDDominio { get; set; }
        public string Dominio { get; set; }
        public List<InstrumentoCriterio> Instrumentos { get; set; } = new List<InstrumentoCriterio>();
    }

    /// <summary>The assessment criteria of a curricular year (0: every year).</summary>
    public partial class CriteriosAno
    {
        public int IdAno { get; set; }
        public List<DominiosCriteriosAvaliacaoSemestres> Dominios { get; set; } = new List<DominiosCriteriosAvaliacaoSemestres>();
    }
}

namespace InovarServices.Semestres.Criterios
{
    using InovarDal.IdentOrmModel.CriteriosSemestre;

    /// <summary>The vocational courses' assessment criteria: each domain of the course and the instruments it uses.</summary>
    public static partial class Service
    {
        /// <summary>The course's criteria by curricular year; idAno 0 takes every year's (a criterion of year 0 holds for all).</summary>
        public static List<CriteriosAno> Get(int idCurso, int idAno, int idEscola, AppItem app)
        {
            var rows = Sql.Q(BdItem.profissional,
                "SELECT c.Fk_Ano, d.Pk_DominiosParaCriteriosProfissional, d.Designacao, c.Instrumento FROM CriterioInstrumento c " +
                "JOIN DominiosParaCriteriosProfissional d ON d.Pk_DominiosParaCriteriosProfissional = c.Fk_DominiosParaCriteriosProfissional " +
                "WHERE d.Fk_Curso = @p0 AND (@p1 = 0 OR c.Fk_Ano IN (0, @p1)) ORDER BY c.Fk_Ano, d.Designacao, c.Instrumento", idCurso, idAno);
            return rows.Rows.Cast<DataRow>().GroupBy(r => Convert.ToInt32(r["Fk_Ano"])).Select(ano => new CriteriosAno
            {
                IdAno = ano.Key,
                Dominios = ano.GroupBy(r => Convert.ToInt32(r["Pk_DominiosParaCriteriosProfissional"])).Select(d => new DominiosCriteriosAvaliacaoSemestres
                {
                    IDDominio = d.Key,
                    Dominio = d.First()["Designacao"] as string ?? "",
                    Instrumentos = d.Select(r => new InstrumentoCriterio { Instrumento = r["Instrumento"] as string ?? "" }).ToList(),
                }).ToList(),
            }).ToList();
        }
    }
}

namespace InovarProfissionalDAL.DAL
{
    public partial class AnoLectivoService
    {
        /// <summary>The start and end of the school year's three terms, in order (1st start, 1st end, 2nd start...); none when the year is not set up.</summary>
        public List<DateTime> GetDatasPeriodos(int anoLectivo)
        {
            var ano = new AnoLectivo(AnoLectivo.Columns.Ano, anoLectivo);
            return ano.IsNew ? new List<DateTime>() : new List<DateTime> { ano.P1DataInicio, ano.P1DataFim, ano.P2DataInicio, ano.P2DataFim, ano.P3DataInicio, ano.P3DataFim };
        }
    }

    public partial class Configuracao
    {
        /// <summary>The school assesses its students by competences (assessment objectives).</summary>
        public bool UsaObjetivosDeAvaliacao => GetColumnValue<bool>("UsaObjetivosDeAvaliacao");
    }

    public partial class Turma
    {
        /// <summary>The course the class follows.</summary>
        public int NumeroOfertaCurso => GetColumnValue<int>("Fk_Curso");
    }
}

namespace InovarDal.DALIDENT
{
    public partial class M_RoteiroMoitum
    {
        /// <summary>The roadmap is shown to the class's students.</summary>
        public bool Publicado { get => GetColumnValue<bool>("Publicado"); set => SetColumnValue("Publicado", value); }
    }
}
