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
    }
}

namespace InovarDal.DataAcessFactorys
{
    /// <summary>The assessment organisations' periods, in the Ident database.</summary>
    public static partial class OrganizacaoFactory
    {
        private const string ColunasPeriodo = "SELECT Pk_OrganizacaoPeriodo, Designacao, Fim, Intercalar, IdOrganizacaoPeriodoBase FROM OrganizacaoPeriodo ";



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

