/*
 * Turns a class's weekly timetable into dated lesson events and reads enrolment, subject and class
 * data. The three public loaders differ only in the database given to Horario. Horario reads the
 * class's weekly slots once and repeats each slot on every matching date. MatriculaService picks
 * its database from the teaching type via BasesDados.De, while TurmaService reads the
 * recurrent-education database. Teacher names come from a Professor record loaded per id.
 */
using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;
using InovarServices.DALDTOs;
using InovarServices.Enumeracoes;

namespace InovarServices.Consulta
{
    /// <summary>A lesson of the timetable on a date.</summary>
    public partial class Evento
    {
        public DateTime Data { get; set; }
        public DateTime DataInicio { get; set; }
        public DateTime DataTermo { get; set; }
        public string Disciplina { get; set; }
        public string Descricao { get; set; }
        public string DescricaoAbreviada { get; set; }
        public bool _MostraNomeDocenteCelulaHorario { get; set; }
        public string _NomeReduzidoDocenteParaCelulaHorario { get; set; }
    }

    /// <summary>The lessons of an enrolment's class, from its weekly timetable (Horario table of each database).</summary>
    public partial class AgendaLoader
    {
        public List<Evento> LoadAgendaComHorarioRegular(int matriculaId, DateTime dataInicio, DateTime dataFim) => Horario(BdItem.basico, matriculaId, dataInicio, dataFim);

        public List<Evento> LoadAgendaComHorarioProfissional(int matriculaId, DateTime dataInicio, DateTime dataFim) => Horario(BdItem.profissional, matriculaId, dataInicio, dataFim);

        public List<Evento> LoadAgendaComHorarioRecorrente(int matriculaId, DateTime dataInicio, DateTime dataFim) => Horario(BdItem.recorrentes, matriculaId, dataInicio, dataFim);

        /// <summary>Each weekly slot (DiaSemana 1 = Monday) on every date of the interval, with the subject and the teacher's short name.</summary>
        private static List<Evento> Horario(BdItem bd, int matriculaId, DateTime dataInicio, DateTime dataFim)
        {
            // Read once, outside the date loop; an unknown matriculaId yields no rows and an empty
            // result.
            var slots = Sql.Q(bd,
                "SELECT h.DiaSemana, h.HoraInicio, h.HoraTermo, h.Fk_Professor, d.Designacao, d.Abreviatura FROM Horario h " +
                "JOIN Disciplina d ON d.Pk_Disciplina = h.Fk_Disciplina JOIN Matricula m ON m.Fk_Turma = h.Fk_Turma WHERE m.Pk_Matricula = @p0", matriculaId);
            var eventos = new List<Evento>();
            // Both ends are inclusive and times are dropped, so Monday 18:00 to Wednesday 09:00
            // covers three dates; an end before the start gives none.
            for (var dia = dataInicio.Date; dia <= dataFim.Date; dia = dia.AddDays(1))
            {
                // DayOfWeek counts Sunday as 0, so DiaSemana 1 matches Mondays; values outside 0
                // to 6 never match.
                foreach (DataRow s in slots.Rows.Cast<DataRow>().Where(r => Convert.ToInt32(r["DiaSemana"]) == (int)dia.DayOfWeek))
                {
                    // Loaded again for each matched slot on each date, so a teacher with ten
                    // lessons is read ten times; Fk_Professor must not be NULL, as Convert.ToInt32
                    // throws on DBNull.
                    var professor = new InovarDal.DALIDENT.Professor(Convert.ToInt32(s["Fk_Professor"])).NomeReduzido;
                    // HoraInicio 08:30 added to the date's midnight gives 08:30 that day. A NULL
                    // Designacao becomes an empty string, while DescricaoAbreviada may stay null.
                    eventos.Add(new Evento
                    {
                        Data = dia,
                        DataInicio = dia + (TimeSpan)s["HoraInicio"],
                        DataTermo = dia + (TimeSpan)s["HoraTermo"],
                        Disciplina = s["Designacao"] as string ?? "",
                        Descricao = s["Designacao"] as string ?? "",
                        DescricaoAbreviada = s["Abreviatura"] as string,
                        _MostraNomeDocenteCelulaHorario = !string.IsNullOrEmpty(professor),
                        _NomeReduzidoDocenteParaCelulaHorario = professor ?? "",
                    });
                }
            }
            return eventos;
        }
    }

    public partial class MatriculaService
    {
        /// <summary>An enrolment's student, class and school year.</summary>
        public partial class StudentDetail
        {
            public int MatriculaId { get; set; }
            public int AlunoId { get; set; }
            public int TurmaId { get; set; }
            public int AnoLectivo { get; set; }
        }

        /// <summary>A subject of an enrolment and its teachers (id, name).</summary>
        public partial class DisciplinaMatricula
        {
            public string Disciplina { get; set; }
            /// <summary>
            /// Keyed by teacher id, so a teacher appears at most once per subject.
            /// </summary>
            public Dictionary<int, string> Professores { get; set; } = new Dictionary<int, string>();
        }

        /// <summary>
        /// The LEFT JOIN keeps an enrolment without a class row, and a NULL Fk_Ano becomes AnoId 0;
        /// an unknown enrolment returns only MatriculaId, with the other numbers 0.
        /// </summary>
        public StudentDetail GetStudentDetails(int matriculaId, TiposEnsino tipoEnsino)
        {
            var rows = Sql.Q(BasesDados.De(tipoEnsino),
                "SELECT m.Fk_Aluno, m.Fk_Turma, m.AnoLectivo, t.Fk_Ano FROM Matricula m LEFT JOIN Turma t ON t.Pk_Turma = m.Fk_Turma WHERE m.Pk_Matricula = @p0", matriculaId);
            if (rows.Rows.Count == 0) return new StudentDetail { MatriculaId = matriculaId };
            var r = rows.Rows[0];
            return new StudentDetail
            {
                MatriculaId = matriculaId,
                AlunoId = Convert.ToInt32(r["Fk_Aluno"]),
                TurmaId = Convert.ToInt32(r["Fk_Turma"]),
                AnoLectivo = Convert.ToInt32(r["AnoLectivo"]),
                AnoId = r["Fk_Ano"] is DBNull ? 0 : Convert.ToInt32(r["Fk_Ano"]),
                Processo = new InovarDal.DALIDENT.IdentAluno(Convert.ToInt32(r["Fk_Aluno"])).NumeroProcesso,
            };
        }

        /// <summary>The subjects of the enrolment's class timetable and who teaches each.</summary>
        public List<DisciplinaMatricula> GetDisciplinasMatricula(int matriculaId, TiposEnsino tipoEnsino)
        {
            var rows = Sql.Q(BasesDados.De(tipoEnsino),
                "SELECT DISTINCT d.Designacao, h.Fk_Professor FROM Horario h JOIN Disciplina d ON d.Pk_Disciplina = h.Fk_Disciplina " +
                "JOIN Matricula m ON m.Fk_Turma = h.Fk_Turma WHERE m.Pk_Matricula = @p0 ORDER BY d.Designacao", matriculaId);
            // GroupBy keeps the ORDER BY sequence. Distinct guards ToDictionary, which throws on a
            // repeated key, for example when a NULL and an empty name merge into one group with
            // the same teacher. Rows (Math, 5), (Math, 7), (Physics, 5) give Math {5, 7} and
            // Physics {5}.
            return rows.Rows.Cast<DataRow>().GroupBy(r => r["Designacao"] as string ?? "").Select(g => new DisciplinaMatricula
            {
                Disciplina = g.Key,
                Professores = g.Select(r => Convert.ToInt32(r["Fk_Professor"])).Distinct().ToDictionary(id => id, id => new InovarDal.DALIDENT.Professor(id).Nome ?? ""),
            }).ToList();
        }
    }
}

namespace RecorrenteService.Services
{
    /// <summary>Classes of the recurrent-education database.</summary>
    public partial class TurmaService
    {
        /// <summary>
        /// Anything not a string, including a missing or NULL result, becomes an empty string.
        /// </summary>
        public string DaNomeDaTurma(int idTurma) => Sql.Scalar(BdItem.recorrentes, "SELECT Designacao FROM Turma WHERE Pk_Turma = @p0", idTurma) as string ?? "";

        /// <summary>The class director (none or one).</summary>
        public List<DTODirectorTurma> DaDadosDirectorTurma(int idTurma)
        {
            var value = Sql.Scalar(BdItem.recorrentes, "SELECT Fk_DirectorTurma FROM Turma WHERE Pk_Turma = @p0", idTurma);
            // An id of 0 means no director and an empty list; otherwise the list holds one entry.
            var id = value == null ? 0 : Convert.ToInt32(value);
            var lista = new List<DTODirectorTurma>();
            if (id != 0) lista.Add(new DTODirectorTurma { PK_Professor = id, Nome = new InovarDal.DALIDENT.Professor(id).Nome });
            return lista;
        }
    }
}
