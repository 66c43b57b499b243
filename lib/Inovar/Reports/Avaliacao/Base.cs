using System;
using System.Collections.Generic;
using System.Data;
using SubSonic;

// Namespaces the term assessment report files (CS03, CS04, CS15, EB056) import without using any of their types.
namespace InovarServices.GLOBAL_.NotasEB { internal static class NamespaceMarkerAvaliacao { } }
namespace InovarServices.Fonte_dados.DAL { internal static class NamespaceMarkerAvaliacao { } }
namespace InovarServices.Structs.Consulta { internal static class NamespaceMarkerAvaliacao { } }
namespace InovarServices.CopiaSeguranca { internal static class NamespaceMarkerAvaliacao { } }
namespace Relatorios.Common { internal static class NamespaceMarkerAvaliacao { } }

namespace Relatorios.Alunos.Enums
{
    /// <summary>Which student number a report prints: the process number or the number in the class.</summary>
    public enum NumeroAluno { Processo, Numero }
}

namespace InovarDal.IdentOrmModel
{
    /// <summary>A moment of an evaluation organisation (a semester, or an interim inside one), from the Ident database.</summary>
    public partial class OrganizacaoPeriodo
    {
        public int Id { get; set; }
        public int IdOrganizacao { get; set; }
        public string Designacao { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime Fim { get; set; }
        /// <summary>The classic term (1 to 3) the moment stands for.</summary>
        public int PeriodoClassico { get; set; }
        public bool Intercalar { get; set; }
        /// <summary>For an interim, the moment it belongs to.</summary>
        public int IdOrganizacaoPeriodoBase { get; set; }

        public override bool Equals(object obj) => obj is OrganizacaoPeriodo o && o.Id == Id;
        public override int GetHashCode() => Id;
    }
}

namespace InovarDal.DataAcessFactorys
{
    using InovarDal.IdentOrmModel;
    using InovarMais.Core.Shared;
    using Sql = InovarMais.Core.SQL;

    /// <summary>The evaluation organisations' moments kept in the Ident database.</summary>
    public static partial class OrganizacaoFactory
    {
        private const string Colunas = "SELECT Pk_OrganizacaoPeriodo, Fk_Organizacao, Designacao, Inicio, Fim, PeriodoClassico, Intercalar, IdOrganizacaoPeriodoBase FROM OrganizacaoPeriodo ";

        /// <summary>The moment of that id; null when there is none.</summary>
        public static OrganizacaoPeriodo GetPeriodoById(int id) => Ler(Sql.Q(BdItem.Ident, Colunas + "WHERE Pk_OrganizacaoPeriodo = @p0", id)).Find(x => true);

        /// <summary>The interims of a moment, in order.</summary>
        public static List<OrganizacaoPeriodo> GetPeriodosIntercalares(int idPeriodoBase) =>
            Ler(Sql.Q(BdItem.Ident, Colunas + "WHERE Intercalar AND IdOrganizacaoPeriodoBase = @p0 ORDER BY Ordem, Inicio, Pk_OrganizacaoPeriodo", idPeriodoBase));

        private static List<OrganizacaoPeriodo> Ler(DataTable tabela)
        {
            var lista = new List<OrganizacaoPeriodo>();
            foreach (DataRow r in tabela.Rows)
            {
                lista.Add(new OrganizacaoPeriodo
                {
                    Id = Convert.ToInt32(r["Pk_OrganizacaoPeriodo"]),
                    IdOrganizacao = r["Fk_Organizacao"] == DBNull.Value ? 0 : Convert.ToInt32(r["Fk_Organizacao"]),
                    Designacao = r["Designacao"] as string ?? "",
                    Inicio = r["Inicio"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(r["Inicio"]),
                    Fim = r["Fim"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(r["Fim"]),
                    PeriodoClassico = Convert.ToInt32(r["PeriodoClassico"]),
                    Intercalar = (bool)r["Intercalar"],
                    IdOrganizacaoPeriodoBase = Convert.ToInt32(r["IdOrganizacaoPeriodoBase"]),
                });
            }
            return lista;
        }
    }
}

namespace InovarDal.DataStructRegular
{
    /// <summary>A class's lesson-summary settings (class extra data).</summary>
    public partial class ConfigTurmaSumario
    {
        public bool CalculaAulasPelosSumarios { get; set; }
        public bool PublicarSumariosFuturos { get; set; }
    }
}

namespace InovarDal.DataStructRegular
{
    /// <summary>The evaluation organisation (semesters) a class follows and what it publishes for each of its moments (class extra data).</summary>
    public partial class ConfigTurmaAvaliacaoSemestres
    {
        public int IdOrganizacao { get; set; }
        public List<InovarDal.IdentOrmModel.OrganizacaoPeriodo> Periodos { get; set; } = new List<InovarDal.IdentOrmModel.OrganizacaoPeriodo>();
        public List<ConfigComplementarPeriodos> ConfigExtra { get; set; } = new List<ConfigComplementarPeriodos>();

        /// <summary>What a class publishes for one moment of its evaluation organisation.</summary>
        public partial class ConfigComplementarPeriodos
        {
            public int IdPeriodo { get; set; }
            public bool Publicar { get; set; }
            public bool PublicarSinteses { get; set; }
        }
    }
}

namespace InovarDal.DALENSINOBASICO
{
    /// <summary>The school's settings for the regular classes.</summary>
    public partial class Configuracao : ActiveRecord<Configuracao>
    {
        /// <summary>Lessons given are counted from the lesson summaries.</summary>
        public bool UsaSumarios { get => GetColumnValue<bool>("UsaSumarios"); set => SetColumnValue("UsaSumarios", value); }
        /// <summary>Lesson and absence totals are those of the period, not of the year so far.</summary>
        public bool TotalAulasFaltasPorPeriodo { get => GetColumnValue<bool>("TotalAulasFaltasPorPeriodo"); set => SetColumnValue("TotalAulasFaltasPorPeriodo", value); }
    }
}
