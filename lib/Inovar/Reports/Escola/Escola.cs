/*
 * Maps the school's printing locality column and a table of report logos through SubSonic
 * ActiveRecord, registers the "imagens" provider that table uses, and gives a school lookup that
 * never returns null. The logo class builds its table schema once into a static field and returns
 * it from GetSchema. Its properties read and write through the column-name constants, so every
 * column name is written only once.
 */
using System.Data;
using SubSonic;

namespace InovarDal.DALIDENT
{
    public partial class Escola
    {
        /// <summary>The locality printed after the school's name on documents (e.g. "Lisboa, 3 de maio de 2024").</summary>
        public string LocalidadeImpressao { get => GetColumnValue<string>("LocalidadeImpressao"); set => SetColumnValue("LocalidadeImpressao", value); }
    }
}

namespace InovarDal.DALIMAGENS
{
    public static partial class DB
    {
        /// <summary>
        /// Provider name shared by the Select helper and the logo table's schema, so both target
        /// the same database.
        /// </summary>
        public const string Provider = "imagens";
        public static Select Select(params string[] columns) => new Select(Provider, columns);
    }

    /// <summary>The school's own logo printed on basic-education reports.</summary>
    public partial class LogotiposRelatoriosEnsinoBasico : ActiveRecord<LogotiposRelatoriosEnsinoBasico>
    {
        /// <summary>
        /// The key and column/value constructors load a row at once; the parameterless one starts
        /// an unsaved record.
        /// </summary>
        public LogotiposRelatoriosEnsinoBasico() { }
        public LogotiposRelatoriosEnsinoBasico(object keyId) { LoadByKey(keyId); }
        public LogotiposRelatoriosEnsinoBasico(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Built once when the class is initialised; every instance's GetSchema returns this same
        /// object.
        /// </summary>
        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            var table = new TableSchema.Table("LogotiposRelatoriosEnsinoBasico", DB.Provider);
            table.AddColumn(Columns.Pk_LogotiposRelatoriosEnsinoBasico, DbType.Int32, true, true);
            table.AddColumn(Columns.Fk_Escola, DbType.Int32);
            // The logo is held as raw bytes (DbType.Binary) and exposed as byte[].
            table.AddColumn(Columns.LogotipoEscola, DbType.Binary);
            return table;
        }

        public struct Columns
        {
            public const string Pk_LogotiposRelatoriosEnsinoBasico = "Pk_LogotiposRelatoriosEnsinoBasico", Fk_Escola = "Fk_Escola", LogotipoEscola = "LogotipoEscola";
        }

        /// <summary>
        /// Reads and writes go through the Columns constants, the same names BuildSchema registers.
        /// </summary>
        public int Fk_Escola { get => GetColumnValue<int>(Columns.Fk_Escola); set => SetColumnValue(Columns.Fk_Escola, value); }
        public byte[] LogotipoEscola { get => GetColumnValue<byte[]>(Columns.LogotipoEscola); set => SetColumnValue(Columns.LogotipoEscola, value); }
    }
}

namespace InovarServices
{
    public static partial class NIFs
    {
        /// <summary>Colégio Ralnetra: its assessment reports use the EB173 layout.</summary>
        public const string ColegioRalnetra = "501372610";
    }
}

namespace InovarServices.GLOBAL_
{
    public partial class EscolaService
    {
        /// <summary>The school's record; an empty one (no name, no locality) when the school isn't stored.</summary>
        public InovarDal.DALIDENT.Escola TryGetDadosEscola(int idEscola)
        {
            // Loads by key; when no row matches, IsLoaded is false and a new unsaved record is
            // returned instead, so callers always get an object to read.
            var escola = new InovarDal.DALIDENT.Escola(idEscola);
            return escola.IsLoaded ? escola : new InovarDal.DALIDENT.Escola();
        }
    }
}
