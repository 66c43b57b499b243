using System;
using System.Collections.Generic;
using System.Data;
using SubSonic;

// Namespaces the R4 report files import without using any of their types.
namespace InovarServices.GLOBAL_.NotasEB { internal static class R4Marker { } }
namespace InovarServices.Fonte_dados.DAL { internal static class R4Marker { } }
namespace InovarServices.Structs.Consulta { internal static class R4Marker { } }
namespace InovarServices.CopiaSeguranca { internal static class R4Marker { } }
namespace Relatorios.Common { internal static class R4Marker { } }
namespace i9.Services.AtividadesExtra.Services { internal static class R4Marker { } }

namespace InovarMais.Core.Extensions.Data
{
    public static partial class DataRowExt
    {
        /// <summary>The column's value as text; "" when the column is missing or null.</summary>
        public static string Try(this DataRow row, string column)
        {
            if (row == null || !row.Table.Columns.Contains(column) || row[column] == DBNull.Value) return "";
            return Convert.ToString(row[column]);
        }

        /// <summary>The column's value as a number; the default when the column is missing, null or no number.</summary>
        public static int Try(this DataRow row, string column, int padrao)
        {
            return int.TryParse(row.Try(column), out var valor) ? valor : padrao;
        }
    }
}

namespace InovarMais.Core.Shared
{
    /// <summary>How a printed document is delivered.</summary>
    public enum DownloadContentType { Pdf, PDF = Pdf, PdfSaveDialog, Word, Excel }
}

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

        /// <summary>All moments of an organisation, in order.</summary>
        public static List<OrganizacaoPeriodo> GetPeriodos(int idOrganizacao) =>
            Ler(Sql.Q(BdItem.Ident, Colunas + "WHERE Fk_Organizacao = @p0 ORDER BY Ordem, Inicio, Pk_OrganizacaoPeriodo", idOrganizacao));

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

namespace InovarDal.DataStructRegular.ConfigTurmaAvaliacaoSemestres
{
    /// <summary>What a class publishes for one moment of its evaluation organisation.</summary>
    public partial class ConfigComplementarPeriodos
    {
        public int IdPeriodo { get; set; }
        public bool Publicar { get; set; }
        public bool PublicarSinteses { get; set; }
    }

    /// <summary>The evaluation organisation (semesters) a class follows (class extra data); none means terms.</summary>
    public partial class ConfigMomentosAvTurma
    {
        public int IdOrganizacao { get; set; }
        public List<ConfigComplementarPeriodos> ConfigExtra { get; set; } = new List<ConfigComplementarPeriodos>();
    }
}

namespace InovarDal.DALENSINOBASICO
{
    public partial class Matricula
    {
        /// <summary>The school year (NomeAnoEscolar) of the enrolment.</summary>
        public int Fk_Nivel { get => GetColumnValue<int>("Fk_Nivel"); set => SetColumnValue("Fk_Nivel", value); }
        public int Fk_EncarregadoEducacao { get => GetColumnValue<int>("Fk_EncarregadoEducacao"); set => SetColumnValue("Fk_EncarregadoEducacao", value); }
    }

    /// <summary>The school's settings for the regular classes.</summary>
    public partial class Configuracao : ActiveRecord<Configuracao>
    {
        public Configuracao() { }
        public Configuracao(object keyId) { LoadByKey(keyId); }
        public Configuracao(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            var table = new TableSchema.Table("Configuracao", DB.Provider);
            table.AddColumn(Columns.Pk_Configuracao, DbType.Int32, true, true);
            table.AddColumn(Columns.Fk_Escola, DbType.Int32);
            table.AddColumn(Columns.UsaSumarios, DbType.Boolean);
            table.AddColumn(Columns.TotalAulasFaltasPorPeriodo, DbType.Boolean);
            return table;
        }

        public struct Columns
        {
            public const string Pk_Configuracao = "Pk_Configuracao", Fk_Escola = "Fk_Escola", UsaSumarios = "UsaSumarios", TotalAulasFaltasPorPeriodo = "TotalAulasFaltasPorPeriodo";
        }

        public int Fk_Escola { get => GetColumnValue<int>(Columns.Fk_Escola); set => SetColumnValue(Columns.Fk_Escola, value); }
        /// <summary>Lessons given are counted from the lesson summaries.</summary>
        public bool UsaSumarios { get => GetColumnValue<bool>(Columns.UsaSumarios); set => SetColumnValue(Columns.UsaSumarios, value); }
        /// <summary>Lesson and absence totals are those of the period, not of the year so far.</summary>
        public bool TotalAulasFaltasPorPeriodo { get => GetColumnValue<bool>(Columns.TotalAulasFaltasPorPeriodo); set => SetColumnValue(Columns.TotalAulasFaltasPorPeriodo, value); }
    }

    public partial class Turma : ActiveRecord<Turma>
    {
        public Turma() { }
        public Turma(object keyId) { LoadByKey(keyId); }
        public Turma(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            var table = new TableSchema.Table("Turma", DB.Provider);
            table.AddColumn(Columns.Pk_Turma, DbType.Int32, true, true);
            table.AddColumn(Columns.Designacao, DbType.String);
            table.AddColumn(Columns.Fk_Ano, DbType.Int32);
            table.AddColumn(Columns.AnoLectivo, DbType.Int32);
            return table;
        }

        public struct Columns
        {
            public const string Pk_Turma = "Pk_Turma", Designacao = "Designacao", Fk_Ano = "Fk_Ano", AnoLectivo = "AnoLectivo";
        }

        public int Pk_Turma { get => GetColumnValue<int>(Columns.Pk_Turma); set => SetColumnValue(Columns.Pk_Turma, value); }
        public string Designacao { get => GetColumnValue<string>(Columns.Designacao); set => SetColumnValue(Columns.Designacao, value); }
        /// <summary>The school year (NomeAnoEscolar) of the class.</summary>
        public int Fk_Ano { get => GetColumnValue<int>(Columns.Fk_Ano); set => SetColumnValue(Columns.Fk_Ano, value); }
        public int AnoLectivo { get => GetColumnValue<int>(Columns.AnoLectivo); set => SetColumnValue(Columns.AnoLectivo, value); }
    }

    /// <summary>A school year (1.º, 2.º..., pre-school) and its teaching level.</summary>
    public partial class NomeAnoEscolar : ActiveRecord<NomeAnoEscolar>
    {
        public NomeAnoEscolar() { }
        public NomeAnoEscolar(object keyId) { LoadByKey(keyId); }
        public NomeAnoEscolar(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            var table = new TableSchema.Table("NomeAnoEscolar", DB.Provider);
            table.AddColumn(Columns.Pk_NomeAnoEscolar, DbType.Int32, true, true);
            table.AddColumn(Columns.Designacao, DbType.String);
            table.AddColumn(Columns.Fk_NivelEnsino, DbType.Int32);
            return table;
        }

        public struct Columns
        {
            public const string Pk_NomeAnoEscolar = "Pk_NomeAnoEscolar", Designacao = "Designacao", Fk_NivelEnsino = "Fk_NivelEnsino";
        }

        public int Pk_NomeAnoEscolar { get => GetColumnValue<int>(Columns.Pk_NomeAnoEscolar); set => SetColumnValue(Columns.Pk_NomeAnoEscolar, value); }
        public string Designacao { get => GetColumnValue<string>(Columns.Designacao); set => SetColumnValue(Columns.Designacao, value); }
        public int Fk_NivelEnsino { get => GetColumnValue<int>(Columns.Fk_NivelEnsino); set => SetColumnValue(Columns.Fk_NivelEnsino, value); }
    }
}
