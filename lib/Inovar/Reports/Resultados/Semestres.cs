/*
 * Builds results prints for classes evaluated by semesters instead of terms. S15 picks the class's
 * moments whose interim flag matches the request, in start order, asks S16 for each moment's
 * table, stamps each row with the moment's designation and merges the tables into one. S16 maps
 * one OrganizacaoPeriodo onto MapaAvaliacao.Listar, using the moment's id as the period key and
 * its end as the last date. The partial classes also add a short interim designation and per-term
 * publication settings.
 */
using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarDal.DataStructRegular;
using InovarDal.IdentOrmModel;
using InovarMais.Core.Shared;
using InovarServices.Enumeracoes;

namespace InovarDal.IdentOrmModel
{
    /// <summary>A moment (semester, or an interim inside one) of an evaluation organisation (OrganizacaoPeriodo of the Ident database).</summary>
    public partial class OrganizacaoPeriodo
    {
        public string DesignacaoExtensaIntercalarCurta { get; set; }
    }
}

namespace InovarDal.DataStructRegular
{
    /// <summary>A class's publication settings per term (class extra data, Turma.DadosExtra).</summary>
    public partial class ConfigTurmaAvaliacao
    {
        /// <summary>
        /// Per-term flags, each a separate setting, split into final and interim, grades and
        /// summaries.
        /// </summary>
        public bool Publicar1P { get; set; }
        public bool Publicar2P { get; set; }
        public bool Publicar3P { get; set; }
        public bool PublicarSinteses1P { get; set; }
        public bool PublicarSinteses2P { get; set; }
        public bool PublicarSinteses3P { get; set; }
        public bool Publicar1PIntercalar { get; set; }
        public bool Publicar2PIntercalar { get; set; }
        public bool Publicar3PIntercalar { get; set; }
        public bool PublicarSintesesIntercalares1P { get; set; }
        public bool PublicarSintesesIntercalares2P { get; set; }
        public bool PublicarSintesesIntercalares3P { get; set; }
        public DateTime Inicio1P { get; set; }
        public DateTime Inicio2P { get; set; }
        public DateTime Inicio3P { get; set; }
        public DateTime Fim1P { get; set; }
        public DateTime Fim2P { get; set; }
        public DateTime Fim3P { get; set; }
        public DateTime Intercalar1P { get; set; }
        public DateTime Intercalar2P { get; set; }
        public DateTime Intercalar3P { get; set; }
    }
}

namespace InovarServices.Semestres.Relatorios
{
    /// <summary>Assessment sheet of a class evaluated by semesters: every moment's grades of the enrolment.</summary>
    public partial class S15
    {
        public DataTable Imprimir(int turmaId, int matriculaId, bool usaSumarios, bool intercalar, bool acumulado)
        {
            var table = new DataTable();
            foreach (var periodo in MomentosAvaliacaoHelper.PeriodosDaTurma(turmaId, AppItem.Regular).Where(p => p.Intercalar == intercalar).OrderBy(p => p.Inicio))
            {
                var rows = new S16().Imprimir(matriculaId, turmaId, usaSumarios, intercalar, acumulado, periodo);
                // Adds Periodo when Listar's table lacks it, so each merged row records which
                // moment it came from.
                if (!rows.Columns.Contains("Periodo")) rows.Columns.Add("Periodo", typeof(string));
                foreach (DataRow r in rows.Rows) r["Periodo"] = periodo.Designacao;
                // Merge appends the rows, so the rows of all moments end up in one table in start
                // order.
                table.Merge(rows);
            }
            return table;
        }
    }

    /// <summary>Results of one semester moment: grades stored under the moment's id, absences within its dates.</summary>
    public partial class S16
    {
        public DataTable Imprimir(int matriculaId, int turmaId, bool usaSumarios, bool intercalar, bool acumulado, OrganizacaoPeriodo periodo)
        {
            // A missing moment gives an empty table with no columns.
            if (periodo == null) return new DataTable();
            // Cumulative counts start at the earliest start among all moments PeriodosDaTurma
            // returns, interim or not; otherwise they start at the moment's own start.
            // DefaultIfEmpty keeps Min from failing on an empty list.
            var inicio = acumulado ? MomentosAvaliacaoHelper.PeriodosDaTurma(turmaId, AppItem.Regular).Select(p => p.Inicio).DefaultIfEmpty(periodo.Inicio).Min() : periodo.Inicio;
            // The interim flag is set when either the request or the moment itself is interim.
            return EnsinoBasico.MapaAvaliacao.Listar(matriculaId, turmaId, periodo.Id, intercalar || periodo.Intercalar, inicio, periodo.Fim, usaSumarios);
        }
    }
}
