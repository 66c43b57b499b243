/*
 * Maps tables of the Ident database to SubSonic ActiveRecord classes. Each class builds its schema
 * once into a static field, which GetSchema returns. The schema and the typed properties take
 * column names from one Columns struct, so the two stay in step. DB.Provider names the provider
 * that every schema and DB.Select use.
 */
using System;
using System.Data;
using SubSonic;

// Data-access classes of the Ident database (one class a table, columns by name).
namespace InovarDal.DALIDENT
{
    public static partial class DB
    {
        public const string Provider = "Ident";
        /// <summary>
        /// Builds a Select bound to the Ident provider, so callers need not name it.
        /// </summary>
        public static Select Select(params string[] columns) => new Select(Provider, columns);
    }

    public partial class Escola : EscolaRecord<Escola>
    {
        public Escola() { }
        /// <summary>
        /// Loads the row whose key equals keyId; the next constructor loads by one column's value
        /// instead.
        /// </summary>
        public Escola(object keyId) { LoadByKey(keyId); }
        public Escola(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// The column list comes from EscolaRecord, given this database's provider name.
        /// </summary>
        public static readonly TableSchema.Table Schema = BuildSchema(DB.Provider);
        public override TableSchema.Table GetSchema() => Schema;
    }

    public partial class IdentAluno : ActiveRecord<IdentAluno>
    {
        public IdentAluno() { }
        public IdentAluno(object keyId) { LoadByKey(keyId); }
        public IdentAluno(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// BuildSchema reads only consts, so the order of static initialisation does not affect it.
        /// </summary>
        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            var table = new TableSchema.Table("IdentAluno", DB.Provider);
            // Only the key column gets the two true arguments; the other columns pass their type
            // alone.
            table.AddColumn(Columns.Pk_IdentAluno, DbType.Int32, true, true);
            table.AddColumn(Columns.NumeroProcesso, DbType.Int32);
            table.AddColumn(Columns.Nome, DbType.String);
            table.AddColumn(Columns.Nascimento, DbType.DateTime);
            // The Binary column is read and written as byte[] through Fotografia.
            table.AddColumn(Columns.Fotografia, DbType.Binary);
            return table;
        }

        public struct Columns
        {
            /// <summary>
            /// The single source of the column names. Schema and properties both use these, so a
            /// renamed column is changed here only.
            /// </summary>
            public const string Pk_IdentAluno = "Pk_IdentAluno", NumeroProcesso = "NumeroProcesso", Nome = "Nome", Nascimento = "Nascimento", Fotografia = "Fotografia";
        }

        public int Pk_IdentAluno { get => GetColumnValue<int>(Columns.Pk_IdentAluno); set => SetColumnValue(Columns.Pk_IdentAluno, value); }
        public int NumeroProcesso { get => GetColumnValue<int>(Columns.NumeroProcesso); set => SetColumnValue(Columns.NumeroProcesso, value); }
        public string Nome { get => GetColumnValue<string>(Columns.Nome); set => SetColumnValue(Columns.Nome, value); }
        public DateTime Nascimento { get => GetColumnValue<DateTime>(Columns.Nascimento); set => SetColumnValue(Columns.Nascimento, value); }
        public byte[] Fotografia { get => GetColumnValue<byte[]>(Columns.Fotografia); set => SetColumnValue(Columns.Fotografia, value); }
    }
}
