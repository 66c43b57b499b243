/*
 * Binds the shared Escola and Matricula column sets, plus a few tables of their own, to the basic,
 * vocational, recurrent and MISI databases through SubSonic ActiveRecord. Each namespace has a DB
 * class whose Provider const names its database. The Escola and Matricula subclasses pass that
 * name to the shared BuildSchema of EscolaRecord or MatriculaRecord, so one column list serves
 * several databases. Configuracao, Turma and T_Codigos_Postai build their own schemas. Each class
 * builds its schema once into a static field that GetSchema returns.
 */
using System.Data;
using InovarDal;
using SubSonic;

// Data-access classes of the basic, vocational, recurrent and MISI databases.
namespace InovarDal.DALENSINOBASICO
{
    public static partial class DB
    {
        public const string Provider = "basico";
        /// <summary>
        /// A Select bound to the basic provider, following the same pattern as the other DB
        /// classes.
        /// </summary>
        public static Select Select(params string[] columns) => new Select(Provider, columns);
    }

    public partial class Matricula : MatriculaRecord<Matricula>
    {
        public Matricula() { }
        public Matricula(object keyId) { LoadByKey(keyId); }
        public Matricula(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Uses the same Matricula columns as the vocational and recurrent classes, but under the
        /// basico provider.
        /// </summary>
        public static readonly TableSchema.Table Schema = BuildSchema(DB.Provider);
        public override TableSchema.Table GetSchema() => Schema;
    }
}

namespace InovarProfissionalDAL.DAL
{
    public static partial class DB
    {
        public const string Provider = "profissional";
        /// <summary>
        /// A Select bound to the vocational provider.
        /// </summary>
        public static Select Select(params string[] columns) => new Select(Provider, columns);
    }

    public partial class Escola : EscolaRecord<Escola>
    {
        public Escola() { }
        public Escola(object keyId) { LoadByKey(keyId); }
        public Escola(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// The shared school columns, read from the vocational database.
        /// </summary>
        public static readonly TableSchema.Table Schema = BuildSchema(DB.Provider);
        public override TableSchema.Table GetSchema() => Schema;
    }

    public partial class Matricula : MatriculaRecord<Matricula>
    {
        public Matricula() { }
        public Matricula(object keyId) { LoadByKey(keyId); }
        public Matricula(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = BuildSchema(DB.Provider);
        public override TableSchema.Table GetSchema() => Schema;
    }

    /// <summary>The vocational school's report settings.</summary>
    public partial class Configuracao : ActiveRecord<Configuracao>
    {
        public Configuracao() { }
        public Configuracao(object keyId) { LoadByKey(keyId); }
        public Configuracao(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            // Builds three columns, of which only the key gets the two true arguments.
            var table = new TableSchema.Table("Configuracao", DB.Provider);
            table.AddColumn(Columns.Pk_Configuracao, DbType.Int32, true, true);
            table.AddColumn(Columns.Fk_Escola, DbType.Int32);
            table.AddColumn(Columns.MostraLicencaNosRelatorios, DbType.Boolean);
            return table;
        }

        public struct Columns
        {
            public const string Pk_Configuracao = "Pk_Configuracao", Fk_Escola = "Fk_Escola", MostraLicencaNosRelatorios = "MostraLicencaNosRelatorios";
        }

        /// <summary>
        /// Pk_Configuracao is in the schema but has no property here; only Fk_Escola and the flag
        /// are exposed.
        /// </summary>
        public int Fk_Escola { get => GetColumnValue<int>(Columns.Fk_Escola); set => SetColumnValue(Columns.Fk_Escola, value); }
        /// <summary>
        /// Read and written as bool to match the Boolean column type given in BuildSchema.
        /// </summary>
        public bool MostraLicencaNosRelatorios { get => GetColumnValue<bool>(Columns.MostraLicencaNosRelatorios); set => SetColumnValue(Columns.MostraLicencaNosRelatorios, value); }
    }
}

namespace InovarRecorrenteDAL.DAL
{
    public static partial class DB
    {
        public const string Provider = "recorrentes";
        /// <summary>
        /// A Select bound to the recurrent provider.
        /// </summary>
        public static Select Select(params string[] columns) => new Select(Provider, columns);
    }

    public partial class Escola : EscolaRecord<Escola>
    {
        public Escola() { }
        public Escola(object keyId) { LoadByKey(keyId); }
        public Escola(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// The shared school columns, read from the recurrent database.
        /// </summary>
        public static readonly TableSchema.Table Schema = BuildSchema(DB.Provider);
        public override TableSchema.Table GetSchema() => Schema;
    }

    public partial class Matricula : MatriculaRecord<Matricula>
    {
        public Matricula() { }
        public Matricula(object keyId) { LoadByKey(keyId); }
        public Matricula(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = BuildSchema(DB.Provider);
        public override TableSchema.Table GetSchema() => Schema;
    }
    /// <summary>A class of the recurrent-education school.</summary>
    public partial class Turma : ActiveRecord<Turma>
    {
        /// <summary>
        /// Only load by key is offered; this class has no constructor that loads by a column's
        /// value.
        /// </summary>
        public Turma() { }
        public Turma(object keyId) { LoadByKey(keyId); }

        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            // Column names are literals here, not taken from a Columns struct, so a rename must be
            // made in the schema and in AnoLectivo together.
            var table = new TableSchema.Table("Turma", DB.Provider);
            table.AddColumn("Pk_Turma", DbType.Int32, true, true);
            table.AddColumn("AnoLectivo", DbType.Int32);
            return table;
        }

        /// <summary>
        /// Getter only, so AnoLectivo cannot be set through this class; Pk_Turma has no property.
        /// </summary>
        public int AnoLectivo => GetColumnValue<int>("AnoLectivo");
    }
}

namespace InovarDal.DALMISI
{
    public static partial class DB
    {
        /// <summary>
        /// The provider name used by every schema and Select in this namespace.
        /// </summary>
        public const string Provider = "misi";
        public static Select Select(params string[] columns) => new Select(Provider, columns);
    }

    /// <summary>A postal code: 4 digits (Codigo), 3 digits (CP3) and the locality.</summary>
    public partial class T_Codigos_Postai : ActiveRecord<T_Codigos_Postai>
    {
        public T_Codigos_Postai() { }
        public T_Codigos_Postai(object keyId) { LoadByKey(keyId); }

        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            // The table is named T_Codigos_Postais, which differs from the class name; the schema,
            // not the class name, gives the table.
            var table = new TableSchema.Table("T_Codigos_Postais", DB.Provider);
            table.AddColumn(Columns.Pk_CodigoPostal, DbType.Int32, true, true);
            table.AddColumn(Columns.Codigo, DbType.String);
            table.AddColumn(Columns.CP3, DbType.String);
            table.AddColumn(Columns.Localidade, DbType.String);
            return table;
        }

        public struct Columns
        {
            /// <summary>
            /// Codigo and CP3 are string columns, so their digits are kept as stored text rather
            /// than as numbers.
            /// </summary>
            public const string Pk_CodigoPostal = "Pk_CodigoPostal", Codigo = "Codigo", CP3 = "CP3", Localidade = "Localidade";
        }

        /// <summary>
        /// Each property uses the type matching its DbType in BuildSchema; a change to one must
        /// change the other.
        /// </summary>
        public int Pk_CodigoPostal { get => GetColumnValue<int>(Columns.Pk_CodigoPostal); set => SetColumnValue(Columns.Pk_CodigoPostal, value); }
        public string Codigo { get => GetColumnValue<string>(Columns.Codigo); set => SetColumnValue(Columns.Codigo, value); }
        public string CP3 { get => GetColumnValue<string>(Columns.CP3); set => SetColumnValue(Columns.CP3, value); }
        public string Localidade { get => GetColumnValue<string>(Columns.Localidade); set => SetColumnValue(Columns.Localidade, value); }
    }
}
