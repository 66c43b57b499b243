using Sql = InovarMais.Core.SQL;
using System;
using InovarMais.Core.Shared;
using InovarMais.Reporting;

namespace InovarServices.EnsinoBasico.Impressao
{
    /// <summary>
    /// Colégio Ralnetra's term assessment sheet of a basic-education student: the student and class, then the mark of
    /// each subject in the period (the final marks, or the intercalar ones).
    /// </summary>
    public partial class EB173 : RelatorioBase
    {
        public EB173() : base("EB173") { }

        /// <summary>Fills the sheet of the student's enrolment of that school year for the period and returns it.</summary>
        public Telerik.Reporting.Report Generate(int periodo, int alunoId, int anoLectivo, bool avaliacaoFinal)
        {
            var aluno = new InovarDal.DALIDENT.IdentAluno(alunoId);
            var matricula = Sql.Q(BdItem.basico,
                "SELECT m.Pk_Matricula, t.Designacao, t.Fk_Ano FROM Matricula m JOIN Turma t ON t.Pk_Turma = m.Fk_Turma WHERE m.Fk_Aluno = @p0 AND m.AnoLectivo = @p1 ORDER BY m.Pk_Matricula DESC",
                alunoId, anoLectivo);
            var idMatricula = matricula.Rows.Count > 0 ? Convert.ToInt32(matricula.Rows[0]["Pk_Matricula"]) : 0;

            SetToReport(new Cabecalho
            {
                Nome = aluno.Nome,
                NumeroProcesso = aluno.NumeroProcesso,
                Turma = matricula.Rows.Count > 0 ? $"{matricula.Rows[0]["Fk_Ano"]}º {matricula.Rows[0]["Designacao"]}" : "",
                AnoLectivo = $"{anoLectivo}/{anoLectivo + 1}",
                Periodo = avaliacaoFinal ? $"{periodo}º Período" : $"{periodo}º Período (intercalar)",
            });
            AddSource(Sql.Q(BdItem.basico,
                "SELECT d.Nome AS Disciplina, a.Classificacao FROM AvaliacaoDisciplina a JOIN Disciplina d ON d.Pk_Disciplina = a.Fk_Disciplina " +
                "WHERE a.Fk_Matricula = @p0 AND a.Periodo = @p1 AND a.Intercalar = @p2 ORDER BY d.Ordem, d.Nome",
                idMatricula, periodo, !avaliacaoFinal));
            return this;
        }

        /// <summary>The sheet's header.</summary>
        public partial class Cabecalho
        {
            public string Nome { get; set; }
            public int NumeroProcesso { get; set; }
            public string Turma { get; set; }
            public string AnoLectivo { get; set; }
            public string Periodo { get; set; }
        }
    }
}
