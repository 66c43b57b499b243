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
                "SELECT Pk_Matricula, Fk_Turma FROM Matricula WHERE Fk_Aluno = @p0 AND AnoLectivo = @p1 ORDER BY Pk_Matricula DESC",
                alunoId, anoLectivo);
            var idMatricula = matricula.Rows.Count > 0 ? Convert.ToInt32(matricula.Rows[0]["Pk_Matricula"]) : 0;

            SetToReport(new Cabecalho
            {
                Nome = aluno.Nome,
                NumeroProcesso = aluno.NumeroProcesso,
                Turma = matricula.Rows.Count > 0 ? new TurmaService().DaNomeTurmaComAno(Convert.ToInt32(matricula.Rows[0]["Fk_Turma"]), true) : "",
                AnoLectivo = $"{anoLectivo}/{anoLectivo + 1}",
                Periodo = avaliacaoFinal ? $"{periodo}º Período" : $"{periodo}º Período (intercalar)",
            });
            AddSource(Avaliacoes.Q("SELECT av.Disciplina, av.Classificacao FROM av ORDER BY av.Ordem, av.Disciplina",
                Avaliacoes.Valores(idMatricula, periodo, periodo, !avaliacaoFinal, null, null, false)));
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
