using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;
using InovarDal.IdentOrmModel;
using Newtonsoft.Json.Linq;

namespace InovarDal.IdentOrmModel
{
    /// <summary>A period of an assessment organisation (a semester, a term, or an interim moment inside one).</summary>
    public partial class OrganizacaoPeriodo
    {
        public int Id { get; set; }
        public string Designacao { get; set; }
        public DateTime Fim { get; set; }
        public bool Intercalar { get; set; }
        /// <summary>The main period an interim moment belongs to.</summary>
        public int IdOrganizacaoPeriodoBase { get; set; }
    }
}

namespace InovarDal.DataAcessFactorys
{
    /// <summary>The assessment organisations' periods, in the Ident database.</summary>
    public static partial class OrganizacaoFactory
    {
        private const string ColunasPeriodo = "SELECT Pk_OrganizacaoPeriodo, Designacao, Fim, Intercalar, IdOrganizacaoPeriodoBase FROM OrganizacaoPeriodo ";

        /// <summary>The period of that id; null when there is none.</summary>
        public static OrganizacaoPeriodo GetPeriodoById(int id)
        {
            return LerPeriodos(Sql.Q(BdItem.Ident, ColunasPeriodo + "WHERE Pk_OrganizacaoPeriodo = @p0", id)).FirstOrDefault();
        }

        /// <summary>The interim moments of a main period, in calendar order of their end.</summary>
        public static List<OrganizacaoPeriodo> GetPeriodosIntercalares(int idPeriodoBase)
        {
            return LerPeriodos(Sql.Q(BdItem.Ident, ColunasPeriodo + "WHERE Intercalar AND IdOrganizacaoPeriodoBase = @p0 ORDER BY Fim, Pk_OrganizacaoPeriodo", idPeriodoBase));
        }

        internal static List<OrganizacaoPeriodo> LerPeriodos(DataTable rows)
        {
            return rows.Rows.Cast<DataRow>().Select(r => new OrganizacaoPeriodo
            {
                Id = Convert.ToInt32(r["Pk_OrganizacaoPeriodo"]),
                Designacao = r["Designacao"] as string ?? "",
                Fim = r["Fim"] is DateTime fim ? fim : DateTime.MinValue,
                Intercalar = r["Intercalar"] is bool b && b,
                IdOrganizacaoPeriodoBase = r["IdOrganizacaoPeriodoBase"] is DBNull ? 0 : Convert.ToInt32(r["IdOrganizacaoPeriodoBase"]),
            }).ToList();
        }
    }
}

namespace InovarServices.Semestres
{
    public static partial class MomentosAvaliacaoHelper
    {
        /// <summary>
        /// The main (non-interim) period numbered periodoClassico of the organisation a regular class is set to, when the
        /// school uses semesters from the class's school year on; null when the class follows the classic terms.
        /// </summary>
        public static OrganizacaoPeriodo GetPeriodoFromClassicoSeUsaSemestres(int idTurma, int periodoClassico)
        {
            var anoTurma = Sql.Scalar(BdItem.basico, "SELECT AnoLectivo FROM Turma WHERE Pk_Turma = @p0", idTurma);
            var escola = Sql.Q(BdItem.Ident, "SELECT UsaSemestres, AnoInicialSemestres FROM Escola WHERE Pk_Escola = 1");
            if (anoTurma == null || escola.Rows.Count == 0 || !(escola.Rows[0]["UsaSemestres"] is bool usa && usa)) return null;
            if (escola.Rows[0]["AnoInicialSemestres"] is int inicio && Convert.ToInt32(anoTurma) < inicio) return null;

            // The class's organisation is kept in its extra data, under ConfigTurmaAvaliacaoSemestres.
            var json = Sql.Scalar(BdItem.basico, "SELECT Valor FROM DadosExtraTurma WHERE Fk_Turma = @p0 AND Tipo = 'ConfigTurmaAvaliacaoSemestres'", idTurma) as string;
            var idOrganizacao = string.IsNullOrEmpty(json) ? 0 : (int?)JObject.Parse(json)["IdOrganizacao"] ?? 0;
            if (idOrganizacao <= 0) return null;

            return InovarDal.DataAcessFactorys.OrganizacaoFactory.LerPeriodos(Sql.Q(BdItem.Ident,
                "SELECT Pk_OrganizacaoPeriodo, Designacao, Fim, Intercalar, IdOrganizacaoPeriodoBase FROM OrganizacaoPeriodo " +
                "WHERE Fk_Organizacao = @p0 AND NOT Intercalar AND PeriodoClassico = @p1 ORDER BY Fim", idOrganizacao, periodoClassico)).FirstOrDefault();
        }
    }
}
