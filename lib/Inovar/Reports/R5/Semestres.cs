using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarDal.DataAcessFactorys;
using InovarDal.IdentOrmModel;
using InovarMais.Core.Shared;
using InovarServices.Enumeracoes;

namespace InovarDal.IdentOrmModel
{
    /// <summary>An evaluation moment of the school's semester organisation: a semester, or an interim moment of one (IdOrganizacaoPeriodoBase).</summary>
    public partial class OrganizacaoPeriodo
    {
        public int Id { get; set; }
        public string Designacao { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime Fim { get; set; }
        public bool Intercalar { get; set; }
        public int IdOrganizacaoPeriodoBase { get; set; }
        /// <summary>The classic term (1 to 3) the moment stands for.</summary>
        public int PeriodoClassico { get; set; }
    }
}

namespace InovarDal.DataAcessFactorys
{
    /// <summary>The school's evaluation moments, from the Ident database.</summary>
    public static partial class OrganizacaoFactory
    {
        private const string Colunas = "SELECT Pk_OrganizacaoPeriodo, Designacao, Inicio, Fim, Intercalar, Fk_OrganizacaoPeriodoBase, PeriodoClassico FROM OrganizacaoPeriodo ";

        /// <summary>The moment; null when there is none of that id.</summary>
        public static OrganizacaoPeriodo GetPeriodoById(int id) => Ler(Sql.Q(BdItem.Ident, Colunas + "WHERE Pk_OrganizacaoPeriodo = @p0", id)).FirstOrDefault();

        /// <summary>The interim moments of a semester, by start date.</summary>
        public static List<OrganizacaoPeriodo> GetPeriodosIntercalares(int idPeriodoBase) =>
            Ler(Sql.Q(BdItem.Ident, Colunas + "WHERE Intercalar AND Fk_OrganizacaoPeriodoBase = @p0 ORDER BY Inicio, Pk_OrganizacaoPeriodo", idPeriodoBase));

        internal static List<OrganizacaoPeriodo> Ler(DataTable rows) => rows.Rows.Cast<DataRow>().Select(r => new OrganizacaoPeriodo
        {
            Id = Convert.ToInt32(r["Pk_OrganizacaoPeriodo"]),
            Designacao = r["Designacao"] as string ?? "",
            Inicio = r["Inicio"] is DateTime i ? i : new DateTime(1900, 1, 1),
            Fim = r["Fim"] is DateTime f ? f : new DateTime(1900, 1, 1),
            Intercalar = r["Intercalar"] is bool b && b,
            IdOrganizacaoPeriodoBase = r["Fk_OrganizacaoPeriodoBase"] is int pai ? pai : 0,
            PeriodoClassico = r["PeriodoClassico"] is int p ? p : 0,
        }).ToList();
    }
}

namespace InovarServices.Semestres
{
    public static partial class MomentosAvaliacaoHelper
    {
        /// <summary>The (non-interim) moment a regular class uses for the classic term; null when the class doesn't use semesters.</summary>
        public static OrganizacaoPeriodo GetPeriodoFromClassicoSeUsaSemestres(int idTurma, int periodoClassico) =>
            new Consulta.Conf.Turma(idTurma).Conf.ConfigSemestres.Keys.Where(x => !x.Intercalar && x.PeriodoClassico == periodoClassico).OrderBy(x => x.Inicio).FirstOrDefault();
    }
}
