/*
 * Reads the behaviour records of one student's enrolment from the database of the given teaching
 * type and returns them as DTOs, newest first. The query joins the enrolment, so a record only
 * comes back when its enrolment belongs to the given student, and it left-joins the subject, so a
 * record without a subject still appears. The teacher ids of all rows are gathered and resolved to
 * names in a single call, and each row is then mapped with missing text turned into empty strings.
 * The file also declares a class's behaviour-grade settings and points the recurrent-class
 * extra-data service at the recurrent database.
 */
using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;
using InovarServices.DALDTOs;
using InovarServices.Enumeracoes;

namespace InovarServices.DALDTOs
{
    /// <summary>A behaviour record of a student in a lesson: the teacher's note and its grade.</summary>
    public partial class DTOComportamentoAluno
    {
        public DateTime Data { get; set; }
        public string HoraInicio { get; set; }
        public string HoraTermo { get; set; }
        public string Nome_Disciplina { get; set; }
        public string ProfessorNomeReduzido { get; set; }
        public int Grau { get; set; }
        public string Comportamento { get; set; }
    }
}

namespace InovarDal.DataStructRegular
{
    /// <summary>The behaviour grades a class uses (class extra data).</summary>
    public partial class ConfigTurmaComportamento
    {
        /// <summary>
        /// Starts as an empty list, so a class with no grades set can be enumerated without a null
        /// check.
        /// </summary>
        public List<GrauComportamento> Graus { get; set; } = new List<GrauComportamento>();

        public partial class GrauComportamento
        {
            public int Grau { get; set; }
            public string Descricao { get; set; }
            public bool Positiva { get; set; }
            public bool Ativo { get; set; }
        }
    }
}

namespace InovarServices
{
    /// <summary>Extra settings of a recurrent-education class (Turma.DadosExtra of the recurrent database).</summary>
    public partial class DadosExtraTurmaRecorrenteService : DadosExtraTurmaService
    {
        /// <summary>
        /// Only the database changes: the reads and writes come from the base service and run
        /// against the recurrent-education database.
        /// </summary>
        protected override BdItem Bd => BdItem.recorrentes;
    }
}

namespace InovarServices.EnsinoBasico
{
    public partial class ProfessorService
    {
        /// <summary>The enrolment's behaviour records (Comportamento of the teaching type's database), newest first.</summary>
        public List<DTOComportamentoAluno> DaListaComportamentosAlunoConsulta(int alunoId, int matriculaId, TiposEnsino tipoEnsino)
        {
            // The JOIN on Matricula is what ties the enrolment to the student: a matriculaId that
            // belongs to another student gives no rows at all. Records on the same day are ordered
            // by start time, also descending.
            var rows = Sql.Q(BasesDados.De(tipoEnsino),
                "SELECT c.Data, c.HoraInicio, c.HoraTermo, c.Grau, c.Descricao, c.Fk_Professor, d.Designacao FROM Comportamento c JOIN Matricula m ON m.Pk_Matricula = c.Fk_Matricula " +
                "LEFT JOIN Disciplina d ON d.Pk_Disciplina = c.Fk_Disciplina WHERE c.Fk_Matricula = @p0 AND m.Fk_Aluno = @p1 ORDER BY c.Data DESC, c.HoraInicio DESC",
                matriculaId, alunoId).Rows.Cast<DataRow>().ToList();
            // Each teacher id is looked up once, however many records share it. Fk_Professor must
            // hold a value on every row, because Convert.ToInt32 throws on DBNull.
            var professores = UtilService.HashNomesProfessores(rows.Select(r => Convert.ToInt32(r["Fk_Professor"])).Distinct().ToList(), true);
            // Text columns that are NULL become "" through the as-cast. A teacher missing from the
            // lookup gives an empty name. Data and Grau are cast directly, so a NULL in either
            // throws.
            return rows.Select(r => new DTOComportamentoAluno
            {
                Data = (DateTime)r["Data"],
                HoraInicio = r["HoraInicio"] as string ?? "",
                HoraTermo = r["HoraTermo"] as string ?? "",
                Grau = Convert.ToInt32(r["Grau"]),
                Comportamento = r["Descricao"] as string ?? "",
                Nome_Disciplina = r["Designacao"] as string ?? "",
                ProfessorNomeReduzido = professores.TryGetValue(Convert.ToInt32(r["Fk_Professor"]), out var nome) ? nome : "",
            }).ToList();
        }
    }
}
