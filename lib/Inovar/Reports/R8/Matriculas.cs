using Sql = InovarMais.Core.SQL;
using System;
using InovarServices.Enumeracoes;

namespace InovarServices.Consulta
{
    public partial class MatriculaService
    {
        /// <summary>An enrolment's student, class, year of schooling (Fk_Ano of the class) and school year.</summary>
        public partial class StudentDetail
        {
            public int MatriculaId { get; set; }
            public int AlunoId { get; set; }
            public int TurmaId { get; set; }
            public int AnoId { get; set; }
            public int AnoLectivo { get; set; }
        }

        /// <summary>The enrolment in the teaching type's database; all ids 0 when it doesn't exist.</summary>
        public StudentDetail GetStudentDetails(int matriculaId, TiposEnsino tipoEnsino)
        {
            var rows = Sql.Q(BasesDados.De(tipoEnsino),
                "SELECT m.Fk_Aluno, m.Fk_Turma, m.AnoLectivo, t.Fk_Ano FROM Matricula m LEFT JOIN Turma t ON t.Pk_Turma = m.Fk_Turma WHERE m.Pk_Matricula = @p0", matriculaId);
            if (rows.Rows.Count == 0) return new StudentDetail();
            var row = rows.Rows[0];
            return new StudentDetail
            {
                MatriculaId = matriculaId,
                AlunoId = Convert.ToInt32(row["Fk_Aluno"]),
                TurmaId = Convert.ToInt32(row["Fk_Turma"]),
                AnoLectivo = Convert.ToInt32(row["AnoLectivo"]),
                AnoId = row["Fk_Ano"] is DBNull ? 0 : Convert.ToInt32(row["Fk_Ano"]),
            };
        }
    }
}
