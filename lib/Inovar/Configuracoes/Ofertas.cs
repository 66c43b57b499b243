using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;
using InovarServices.DALDTOs;

namespace InovarServices.DALDTOs
{
    /// <summary>A basic-education subject and whether the school offers it in the electronic enrolments of a school year.</summary>
    public partial class DTODisciplinasOferta
    {
        public int IdDisciplina { get; set; }
        public string Disciplina { get; set; }
        public bool Oferta { get; set; }
    }

    /// <summary>A subject a secondary course lets the student choose (its subject type), and whether the school offers it.</summary>
    public partial class DTODisciplinasSecundarioOferta
    {
        public int IdCurso { get; set; }
        public int IdDisciplina { get; set; }
        public string Disciplina { get; set; }
        public int fk_tipodisciplina { get; set; }
        public bool Oferta { get; set; }
    }

    /// <summary>A course of the regular teaching.</summary>
    public partial class DTOCursos
    {
        public int IdCurso { get; set; }
        public string Nome { get; set; }
        public int FK_NivelEnsino { get; set; }
        /// <summary>The course is of secondary education (its teaching level's Codigo is "Secundario").</summary>
        public bool Secundario { get; set; }
    }
}

namespace InovarServices.Consulta
{
    /// <summary>
    /// The subjects offered in the electronic enrolments of a school year (table OfertaMatriculasElectronicas of the regular
    /// database): basic-education subjects with no course (Fk_Curso 0), and the subjects of choice of each secondary course.
    /// </summary>
    public partial class ConfMatriculasElectronicasService
    {
        /// <summary>The subjects of the regular database, which the school may offer.</summary>
        public List<int> GetDisciplinasOferta() =>
            Sql.Q(BdItem.basico, "SELECT Pk_Disciplina FROM Disciplina ORDER BY Pk_Disciplina").Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])).ToList();

        /// <summary>The given subjects with whether they are offered in the year; todas false keeps the offered ones only.</summary>
        public List<DTODisciplinasOferta> GetInfoDisciplinasOferta(int anoLectivo, List<int> disciplinas, bool todas)
        {
            return Sql.Q(BdItem.basico,
                "SELECT d.Pk_Disciplina, d.Designacao AS Nome, EXISTS (SELECT 1 FROM OfertaMatriculasElectronicas o " +
                "WHERE o.AnoLectivo = @p0 AND o.Fk_Curso = 0 AND o.Fk_Disciplina = d.Pk_Disciplina) AS Oferta FROM Disciplina d WHERE d.Pk_Disciplina = ANY(@p1)",
                anoLectivo, disciplinas.ToArray()).Rows.Cast<DataRow>()
                .Select(r => new DTODisciplinasOferta { IdDisciplina = Convert.ToInt32(r["Pk_Disciplina"]), Disciplina = r["Nome"] as string ?? "", Oferta = (bool)r["Oferta"] })
                .Where(x => todas || x.Oferta).ToList();
        }

        /// <summary>The basic-education offer of the year becomes the subjects given as offered.</summary>
        public void SaveListaOfertas(List<DTODisciplinasOferta> ofertas, int anoLectivo)
        {
            Sql.Execute(BdItem.basico, "DELETE FROM OfertaMatriculasElectronicas WHERE AnoLectivo = @p0 AND Fk_Curso = 0", anoLectivo);
            foreach (var oferta in (ofertas ?? new List<DTODisciplinasOferta>()).Where(x => x.Oferta))
                Guardar(anoLectivo, 0, oferta.IdDisciplina);
        }

        /// <summary>The offer of each course given, for the year, becomes its subjects given as offered.</summary>
        public void SaveListaOfertasSecundario(List<DTODisciplinasSecundarioOferta> ofertas, int anoLectivo)
        {
            ofertas = ofertas ?? new List<DTODisciplinasSecundarioOferta>();
            foreach (var curso in ofertas.Select(x => x.IdCurso).Distinct())
                Sql.Execute(BdItem.basico, "DELETE FROM OfertaMatriculasElectronicas WHERE AnoLectivo = @p0 AND Fk_Curso = @p1", anoLectivo, curso);
            foreach (var oferta in ofertas.Where(x => x.Oferta && x.IdCurso > 0))
                Guardar(anoLectivo, oferta.IdCurso, oferta.IdDisciplina);
        }

        /// <summary>The school year the electronic enrolments are made for: the one after the active year.</summary>
        internal int AnoDasMatriculas() => GetAnoLectivoActivo() + 1;

        private static void Guardar(int anoLectivo, int idCurso, int idDisciplina) =>
            Sql.Execute(BdItem.basico, "INSERT INTO OfertaMatriculasElectronicas (AnoLectivo, Fk_Curso, Fk_Disciplina) VALUES (@p0, @p1, @p2)", anoLectivo, idCurso, idDisciplina);
    }
}

namespace InovarServices.EnsinoSecundario
{
    public partial class CurriculosService
    {
        /// <summary>The subject types a secondary course lets the student choose among (foreign languages, specific and technological).</summary>
        private static readonly int[] TiposDeEscolha = { 2, 4, 5, 6, 9, 12 };

        /// <summary>The courses of the school's offer configuration: those of CurriculosServiceNovoLayout's list, with the same flags.</summary>
        public List<DTOCursos> DaListaCursosParaConfiguracaoConsulta(int idEscola, bool activos, bool vocacionais, bool secundario, int anoLectivo) =>
            new EnsinoBasico.CurriculosServiceNovoLayout().DaListaNivelEnsinoECursos(idEscola, activos, vocacionais, secundario, anoLectivo);

        /// <summary>
        /// The active subjects of choice of a secondary course (CursoDisciplina rows of the choice types), with whether the school offers them
        /// in the electronic enrolments' year.
        /// </summary>
        public List<DTODisciplinasSecundarioOferta> DaListaDisciplinasSecundarioOfertaDeEscolha(int idCurso)
        {
            var ano = new Consulta.ConfMatriculasElectronicasService().AnoDasMatriculas();
            return Sql.Q(BdItem.basico,
                "SELECT cd.Fk_Disciplina, cd.Fk_TipoDisciplina, d.Designacao AS Nome, EXISTS (SELECT 1 FROM OfertaMatriculasElectronicas o " +
                "WHERE o.AnoLectivo = @p1 AND o.Fk_Curso = cd.Fk_Curso AND o.Fk_Disciplina = cd.Fk_Disciplina) AS Oferta " +
                "FROM CursoDisciplina cd JOIN Disciplina d ON d.Pk_Disciplina = cd.Fk_Disciplina WHERE cd.Fk_Curso = @p0 AND cd.Activo AND cd.Fk_TipoDisciplina = ANY(@p2)",
                idCurso, ano, TiposDeEscolha).Rows.Cast<DataRow>().Select(r => new DTODisciplinasSecundarioOferta
                {
                    IdCurso = idCurso,
                    IdDisciplina = Convert.ToInt32(r["Fk_Disciplina"]),
                    Disciplina = r["Nome"] as string ?? "",
                    fk_tipodisciplina = Convert.ToInt32(r["Fk_TipoDisciplina"]),
                    Oferta = (bool)r["Oferta"],
                }).ToList();
        }
    }
}
