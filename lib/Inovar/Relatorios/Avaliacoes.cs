using Sql = InovarMais.Core.SQL;
using System;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;

namespace InovarServices.EnsinoBasico.Impressao
{
    /// <summary>
    /// The one store of a regular student's marks: AvaliacaoPeriodo (a row per enrolment, subject, period or semester moment,
    /// final or interim: mark, qualitative mention, descriptive synthesis, lessons planned and given) with its domains
    /// (AvaliacaoDominio); absences are the Falta rows of the subject, lessons given the class's summaries when the school
    /// counts them so, the legend of clauses the Alinea rows of the student's year.
    /// </summary>
    internal static class Avaliacoes
    {
        /// <summary>
        /// The CTE av, a row per subject graded in the moment: Pk_AvaliacaoPeriodo, Fk_Disciplina, Disciplina, Ordem, Classificacao, Mencao,
        /// SinteseDescritiva, APrevistas and ADadas (summed from moment @p2), FJustificadas, FInjustificadas, AAssistidas, Alinea.
        /// Parameters: @p0 enrolment, @p1 moment, @p2 first moment summed, @p3 interim, @p4/@p5 the dates absences (and
        /// summaries) are counted in, @p6 lessons given from the summaries.
        /// </summary>
        internal const string Cte = @"WITH c AS (
SELECT a.Pk_AvaliacaoPeriodo, a.Fk_Disciplina, d.Designacao AS Disciplina, d.Ordem, COALESCE(a.Classificacao, '') AS Classificacao, COALESCE(a.Mencao, '') AS Mencao,
       COALESCE(a.SinteseDescritiva, '') AS SinteseDescritiva,
       (SELECT COALESCE(sum(p.AulasPrevistas), 0) FROM AvaliacaoPeriodo p WHERE p.Fk_Matricula = a.Fk_Matricula AND p.Fk_Disciplina = a.Fk_Disciplina
          AND p.Intercalar = a.Intercalar AND p.Periodo BETWEEN @p2 AND a.Periodo)::int AS APrevistas,
       CASE WHEN @p6 THEN (SELECT count(*) FROM Sumario s WHERE s.Fk_Turma = a.Fk_Turma AND s.Fk_Disciplina = a.Fk_Disciplina AND s.Data::date BETWEEN @p4::date AND @p5::date)
            ELSE (SELECT COALESCE(sum(p.AulasDadas), 0) FROM AvaliacaoPeriodo p WHERE p.Fk_Matricula = a.Fk_Matricula AND p.Fk_Disciplina = a.Fk_Disciplina
                  AND p.Intercalar = a.Intercalar AND p.Periodo BETWEEN @p2 AND a.Periodo) END::int AS ADadas,
       (SELECT count(*) FROM Falta f WHERE f.Fk_Matricula = a.Fk_Matricula AND f.Fk_Disciplina = a.Fk_Disciplina AND f.Justificada AND f.Data::date BETWEEN @p4::date AND @p5::date)::int AS FJustificadas,
       (SELECT count(*) FROM Falta f WHERE f.Fk_Matricula = a.Fk_Matricula AND f.Fk_Disciplina = a.Fk_Disciplina AND NOT f.Justificada AND f.Data::date BETWEEN @p4::date AND @p5::date)::int AS FInjustificadas,
       COALESCE((SELECT string_agg(l.Texto, '; ' ORDER BY l.Ordem) FROM Alinea l JOIN Matricula m ON m.Fk_Nivel = l.Fk_Nivel WHERE m.Pk_Matricula = a.Fk_Matricula), '') AS Alinea
FROM AvaliacaoPeriodo a JOIN Disciplina d ON d.Pk_Disciplina = a.Fk_Disciplina
WHERE a.Fk_Matricula = @p0 AND a.Periodo = @p1 AND a.Intercalar = @p3),
av AS (SELECT c.*, c.ADadas - c.FJustificadas - c.FInjustificadas AS AAssistidas FROM c)
";

        /// <summary>The CTE's parameters followed by the caller's own (@p7 on); no dates count the whole calendar.</summary>
        internal static object[] Valores(int idMatricula, int momento, int desde, bool intercalar, DateTime? inicio, DateTime? fim, bool porSumarios, params object[] mais) =>
            new object[] { idMatricula, momento, desde, intercalar, inicio ?? DateTime.MinValue, fim ?? DateTime.MaxValue, porSumarios }.Concat(mais).ToArray();

        internal static DataTable Q(string select, object[] valores)
        {
            var tabela = Sql.Q(BdItem.basico, Cte + select, valores);
            foreach (DataColumn coluna in tabela.Columns) coluna.ReadOnly = false;
            return tabela;
        }
    }
}
