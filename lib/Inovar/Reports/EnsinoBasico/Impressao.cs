using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarDal.DALENSINOBASICO;
using InovarDal.DALIDENT;
using InovarDal.IdentOrmModel;
using InovarMais.Core.Shared;
using InovarServices.EnsinoBasico;

namespace InovarServices.EnsinoBasico.Impressao
{
    /// <summary>
    /// The rows of a student's period report: one per subject (and per domain of it when asked), with the subject's grade, mention,
    /// descriptive synthesis and lessons/absences, plus the student's totals over all subjects (A_Previstas...) and the
    /// grading legend of the school year (Alinea).
    /// </summary>
    internal static class RegistoAvaliacao
    {
        private const string Consulta = @"
, t AS (SELECT sum(APrevistas) AS P, sum(ADadas) AS D, sum(FJustificadas) AS FJ, sum(FInjustificadas) AS FI FROM av)
SELECT av.Alinea, av.Disciplina AS Disc1, dm.Dominio, dm.Parametro, dm.Classificacao AS Classif_Dominio, av.Classificacao AS Classif_Disc, av.Mencao AS Classificacao,
       av.SinteseDescritiva AS SD1, av.SinteseDescritiva,
       av.APrevistas, av.ADadas, av.AAssistidas, av.FJustificadas, av.FInjustificadas, av.FJustificadas + av.FInjustificadas AS Total,
       t.P AS A_Previstas, t.D AS A_Dadas, t.D - t.FJ - t.FI AS A_Assistidas, t.FJ AS F_Justificadas, t.FI AS F_InJustificadas
FROM av CROSS JOIN t LEFT JOIN AvaliacaoDominio dm ON dm.Fk_AvaliacaoPeriodo = av.Pk_AvaliacaoPeriodo AND @p7
ORDER BY av.Ordem, av.Disciplina, dm.Ordem";

        /// <param name="periodo">The period (or the semester moment's id) whose grades are shown.</param>
        /// <param name="desdePeriodo">Lessons and absences are summed from this period to periodo.</param>
        /// <param name="porSumarios">Lessons given are the class's lesson summaries of the subject between inicio and fim.</param>
        public static DataTable Listar(int idMatricula, int idTurma, int idNivel, int periodo, int desdePeriodo, bool intercalar, bool porSumarios, DateTime inicio, DateTime fim, bool comDominios)
        {
            return Avaliacoes.Q(Consulta, Avaliacoes.Valores(idMatricula, periodo, desdePeriodo, intercalar, inicio, fim, porSumarios, comDominios));
        }

        /// <summary>The dates of the period in the school year of the enrolment (from the first period when acumulado).</summary>
        public static Tuple<DateTime, DateTime> Datas(List<DatasPeriodo> datas, int periodo, bool acumulado)
        {
            var ate = datas.Where(d => d.Periodo <= periodo && (acumulado || d.Periodo == periodo)).ToList();
            return ate.Count == 0 ? Tuple.Create(DateTime.MinValue, DateTime.MaxValue) : Tuple.Create(ate.Min(d => d.Inicio), ate.Max(d => d.Fim));
        }

        /// <summary>The period's rows; an interim one counts lessons and absences up to the period's interim date.</summary>
        public static DataTable ListarPeriodo(int idMatricula, int idTurma, int idNivel, int periodo, bool intercalar, bool porSumarios, bool comDominios)
        {
            var anoLectivo = new Matricula(idMatricula).AnoLectivo;
            var anoLectivoService = new AnoLectivoService();
            var datas = Datas(intercalar ? anoLectivoService.DaListaDatasPeriodosAnoLectivoIntercalar(anoLectivo) : anoLectivoService.DaListaDatasPeriodos(anoLectivo), periodo, false);
            return Listar(idMatricula, idTurma, idNivel, periodo, periodo, intercalar, porSumarios, datas.Item1, datas.Item2, comDominios);
        }

        public static DataTable ListarMomento(int idMatricula, int idTurma, int idNivel, OrganizacaoPeriodo momento, bool intercalar, bool porSumarios, bool comDominios) =>
            Listar(idMatricula, idTurma, idNivel, momento.Id, momento.Id, intercalar, porSumarios, momento.Inicio, momento.Fim, comDominios);
    }

    /// <summary>The data of the period report card (CS05).</summary>
    public partial class EB003
    {
        /// <param name="totalPorPeriodo">Lessons and absences of the period alone; otherwise summed from the first period.</param>
        /// <param name="intercalar">The interim evaluation of the period instead of its end.</param>
        /// <remarks>resultadosFinais, angola, apenasComAvaliacao and semestres don't change the rows.</remarks>
        public DataTable Listar(int idMatricula, int periodo, bool totalPorPeriodo, List<DatasPeriodo> datasPeriodos, int idTurma, bool usaSumarios,
            bool resultadosFinais, bool intercalar, bool angola, bool apenasComAvaliacao, bool semestres)
        {
            var acumulado = !totalPorPeriodo;
            var datas = RegistoAvaliacao.Datas(datasPeriodos, periodo, acumulado);
            return RegistoAvaliacao.Listar(idMatricula, idTurma, new Matricula(idMatricula).Fk_Nivel, periodo, acumulado ? 1 : periodo, intercalar, usaSumarios, datas.Item1, datas.Item2, true);
        }
    }

    /// <summary>The data of the interim period reports (CS03a, CS03c).</summary>
    public partial class EB060
    {
        /// <summary>One row per subject.</summary>
        /// <param name="final">The end-of-period evaluation instead of the interim one.</param>
        public DataTable ListarA(int idTurma, int idMatricula, int idNivel, int periodo, bool porSumarios, bool final) =>
            RegistoAvaliacao.ListarPeriodo(idMatricula, idTurma, idNivel, periodo, !final, porSumarios, false);

        /// <summary>One row per subject and domain.</summary>
        public DataTable ListarC(int idTurma, int idMatricula, int idNivel, int periodo, bool porSumarios, bool final) =>
            RegistoAvaliacao.ListarPeriodo(idMatricula, idTurma, idNivel, periodo, !final, porSumarios, true);
    }

    /// <summary>The data of the interim report CS15.</summary>
    public partial class EB061
    {
        /// <param name="final">The end-of-period evaluation instead of the interim one.</param>
        public DataTable ListarA(int idMatricula, int idNivel, int periodo, int idTurma, bool porSumarios, bool final) =>
            RegistoAvaliacao.ListarPeriodo(idMatricula, idTurma, idNivel, periodo, !final, porSumarios, false);
    }
}

namespace InovarServices.Semestres.Relatorios
{
    using InovarServices.EnsinoBasico.Impressao;

    /// <summary>EB003 for classes organised by semesters: the rows of one evaluation moment.</summary>
    public partial class EB003
    {
        public DataTable Listar(int idMatricula, OrganizacaoPeriodo momento, int idTurma, bool usaSumarios, bool resultadosFinais, bool intercalar, bool angola, bool apenasComAvaliacao, bool semestres) =>
            RegistoAvaliacao.ListarMomento(idMatricula, idTurma, new Matricula(idMatricula).Fk_Nivel, momento, intercalar || momento.Intercalar, usaSumarios, true);
    }

    /// <summary>EB060 for classes organised by semesters.</summary>
    public partial class EB060a
    {
        public DataTable ListarA(int idTurma, int idMatricula, int idNivel, bool porSumarios, bool final, OrganizacaoPeriodo momento) =>
            RegistoAvaliacao.ListarMomento(idMatricula, idTurma, idNivel, momento, momento.Intercalar && !final, porSumarios, false);
    }

    /// <summary>EB061 for classes organised by semesters.</summary>
    public partial class EB061a
    {
        public DataTable ListarA(int idMatricula, int idNivel, OrganizacaoPeriodo momento, int idTurma, bool porSumarios, bool final) =>
            RegistoAvaliacao.ListarMomento(idMatricula, idTurma, idNivel, momento, momento.Intercalar && !final, porSumarios, false);
    }
}
