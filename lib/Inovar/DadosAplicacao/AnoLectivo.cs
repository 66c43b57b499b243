using Sql = InovarMais.Core.SQL;
using System;
using System.Data;
using InovarMais.Core.Shared;
using SubSonic;

namespace InovarServices
{
    /// <summary>The active school year of a database's AnoLectivo table.</summary>
    public static partial class AnosLectivos
    {
        /// <summary>The key of the school year flagged Activo (the latest when several are); 0 when none is.</summary>
        public static int PkActivo(BdItem bd)
        {
            var pk = Sql.Scalar(bd, "SELECT Pk_AnoLectivo FROM AnoLectivo WHERE Activo ORDER BY Ano DESC LIMIT 1");
            return pk == null ? 0 : Convert.ToInt32(pk);
        }
    }
}

namespace InovarServices.EnsinoBasico
{
    public partial class AnoLectivoService
    {
        /// <summary>The key of the school's active year (Ident database), the year the regular teaching works in.</summary>
        /// <param name="tipoEnsino">The asking teaching type; the Ident years are the whole school's.</param>
        public int DaPKAnoLectivoActivo(int tipoEnsino) => AnosLectivos.PkActivo(BdItem.Ident);
    }
}

namespace InovarProfissionalDAL.DAL
{
    public partial class AnoLectivoService
    {
        /// <summary>The key of the vocational database's active year.</summary>
        /// <param name="tipoEnsino">The asking teaching type; the database holds only vocational years.</param>
        public int DaPKAnoLectivoActivo(int tipoEnsino) => InovarServices.AnosLectivos.PkActivo(BdItem.profissional);
    }

    public partial class AnoLectivo
    {
        /// <summary>The year's name, e.g. "2024/2025" (column AnoLectivo).</summary>
        public string AnoLectivoX => GetColumnValue<string>("AnoLectivo");
    }
}

namespace RecorrenteService.Services
{
    /// <summary>School years of the recurrent-education database.</summary>
    public partial class AnoLectivoService
    {
        /// <summary>The key of the recurrent database's active year.</summary>
        /// <param name="tipoEnsino">The asking teaching type; the database holds only recurrent years.</param>
        public int DaPKAnoLectivoActivo(int tipoEnsino) => InovarServices.AnosLectivos.PkActivo(BdItem.recorrentes);
    }
}

namespace InovarDal
{
    /// <summary>Columns of a school year, the same in the Ident and recurrent databases.</summary>
    public abstract partial class AnoLectivoRecord<T> : ActiveRecord<T> where T : AnoLectivoRecord<T>, new()
    {
        protected static TableSchema.Table BuildSchema(string provider)
        {
            var table = new TableSchema.Table("AnoLectivo", provider);
            table.AddColumn(Columns.Pk_AnoLectivo, DbType.Int32, true, true);
            table.AddColumn(Columns.Ano, DbType.Int32);
            table.AddColumn(Columns.AnoLectivoX, DbType.String);
            table.AddColumn(Columns.Activo, DbType.Boolean);
            return table;
        }

        public struct Columns
        {
            public const string Pk_AnoLectivo = "Pk_AnoLectivo", Ano = "Ano", AnoLectivoX = "AnoLectivo", Activo = "Activo";
        }

        public int Pk_AnoLectivo { get => GetColumnValue<int>(Columns.Pk_AnoLectivo); set => SetColumnValue(Columns.Pk_AnoLectivo, value); }
        /// <summary>The year's first calendar year, e.g. 2024.</summary>
        public int Ano { get => GetColumnValue<int>(Columns.Ano); set => SetColumnValue(Columns.Ano, value); }
        /// <summary>The year's name, e.g. "2024/2025".</summary>
        public string AnoLectivoX { get => GetColumnValue<string>(Columns.AnoLectivoX); set => SetColumnValue(Columns.AnoLectivoX, value); }
        public bool Activo { get => GetColumnValue<bool>(Columns.Activo); set => SetColumnValue(Columns.Activo, value); }
        /// <summary>The terms' dates and the term under way (1-3).</summary>
        public DateTime P1DataInicio => GetColumnValue<DateTime>("P1DataInicio");
        public DateTime P2DataInicio => GetColumnValue<DateTime>("P2DataInicio");
        public DateTime P3DataInicio => GetColumnValue<DateTime>("P3DataInicio");
        public DateTime P1DataFim => GetColumnValue<DateTime>("P1DataFim");
        public DateTime P2DataFim => GetColumnValue<DateTime>("P2DataFim");
        public DateTime P3DataFim => GetColumnValue<DateTime>("P3DataFim");
        public int PeriodoActivo => GetColumnValue<int>("PeriodoActivo");
        /// <summary>The school publishes the term's marks on the portal.</summary>
        public bool PublicarNotas1P => GetColumnValue<bool>("PublicarNotas1P");
        public bool PublicarNotas2P => GetColumnValue<bool>("PublicarNotas2P");
        public bool PublicarNotas3P => GetColumnValue<bool>("PublicarNotas3P");
    }
}

namespace InovarDal.DALIDENT
{
    /// <summary>A school year of the school (Ident database).</summary>
    public partial class AnoLectivo : AnoLectivoRecord<AnoLectivo>
    {
        public AnoLectivo() { }
        public AnoLectivo(object keyId) { LoadByKey(keyId); }
        public AnoLectivo(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = BuildSchema(DB.Provider);
        public override TableSchema.Table GetSchema() => Schema;
    }
}

namespace InovarRecorrenteDAL.DAL
{
    /// <summary>A school year of the recurrent-education database.</summary>
    public partial class AnoLectivo : InovarDal.AnoLectivoRecord<AnoLectivo>
    {
        public AnoLectivo() { }
        public AnoLectivo(object keyId) { LoadByKey(keyId); }
        public AnoLectivo(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = BuildSchema(DB.Provider);
        public override TableSchema.Table GetSchema() => Schema;
    }
}
