/*
 * Maps renewal-related tables onto SubSonic ActiveRecord classes whose properties read and write
 * row values by column name through GetColumnValue and SetColumnValue. Classes with a full schema
 * build a TableSchema.Table once into a static Schema field and return it from GetSchema, so
 * loading by key or by column uses that table and its key. RenovacaoRecord<T> takes the derived
 * type as its type argument. This lets RenovacaoMatricula and RenovacaoMatricula9ano share one
 * schema builder and the common column properties while each adds its own. Most renewal columns
 * are exposed read-only.
 */
using System;
using System.Data;
using SubSonic;

// Data-access parts the enrolment-renewal forms read (Ident and basic databases).
namespace InovarDal.DALIDENT
{
    /// <summary>A pre-enrolment: the extra-data questionnaire answers of a student for a school year (JSON in Respostas).</summary>
    public partial class PreMatricula : ActiveRecord<PreMatricula>
    {
        /// <summary>
        /// Loads the row whose columnName equals columnValue through SubSonic's LoadByParam;
        /// Disciplina, Curso and the renewal classes offer the same constructor.
        /// </summary>
        public PreMatricula(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public int Pk_PreMatricula { get => GetColumnValue<int>(Columns.Pk_PreMatricula); set => SetColumnValue(Columns.Pk_PreMatricula, value); }
    }
}

namespace InovarDal.DALENSINOBASICO
{
    public partial class Turma : ActiveRecord<Turma>
    {
        /// <summary>
        /// The class's school-year key, read and written by its literal name;
        /// TurmaService.DaNomeAnoTurma loads a NomeAnoEscolar from it to print the class's year.
        /// </summary>
        public int Fk_Ano { get => GetColumnValue<int>("Fk_Ano"); set => SetColumnValue("Fk_Ano", value); }
    }

    public partial class Disciplina : ActiveRecord<Disciplina>
    {
        public Disciplina(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }
    }

    public partial class Curso : ActiveRecord<Curso>
    {
        public Curso() { }
        /// <summary>
        /// Loads by primary key, the Pk_Curso column declared first in the schema.
        /// </summary>
        public Curso(object keyId) { LoadByKey(keyId); }
        public Curso(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Initialised once, when the type is first used; GetSchema returns this same instance, so
        /// every Curso shares one table definition.
        /// </summary>
        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            var table = new TableSchema.Table("Curso", DB.Provider);
            // Key column, Int32 with both flags set, as each key column built in these schemas is
            // declared.
            table.AddColumn(Columns.Pk_Curso, DbType.Int32, true, true);
            table.AddColumn(Columns.Nome, DbType.String);
            return table;
        }

        public partial struct Columns
        {
            /// <summary>
            /// The schema and the properties both use these constants, so a renamed column is
            /// changed in one place.
            /// </summary>
            public const string Pk_Curso = "Pk_Curso", Nome = "Nome";
        }

        public int Pk_Curso { get => GetColumnValue<int>(Columns.Pk_Curso); set => SetColumnValue(Columns.Pk_Curso, value); }
        public string Nome { get => GetColumnValue<string>(Columns.Nome); set => SetColumnValue(Columns.Nome, value); }
    }

    /// <summary>Columns shared by the renewal forms of the basic and 9th-year enrolments.</summary>
    public abstract partial class RenovacaoRecord<T> : ActiveRecord<T> where T : RenovacaoRecord<T>, new()
    {
        /// <summary>
        /// Derives the key name from the table name: "RenovacaoMatricula" gives
        /// "Pk_RenovacaoMatricula", so each table built here must name its key that way.
        /// </summary>
        protected static TableSchema.Table BuildSchema(string tableName)
        {
            var table = new TableSchema.Table(tableName, DB.Provider);
            table.AddColumn("Pk_" + tableName, DbType.Int32, true, true);
            table.AddColumn(Columns.Fk_Matricula, DbType.Int32);
            table.AddColumn(Columns.ModifiedOn, DbType.DateTime);
            return table;
        }

        public struct Columns
        {
            public const string Fk_Matricula = "Fk_Matricula", ModifiedOn = "ModifiedOn";
        }

        public int Fk_Matricula { get => GetColumnValue<int>(Columns.Fk_Matricula); set => SetColumnValue(Columns.Fk_Matricula, value); }
        /// <summary>
        /// No setter, so ModifiedOn can be read but not changed through this class.
        /// </summary>
        public DateTime ModifiedOn => GetColumnValue<DateTime>(Columns.ModifiedOn);
        public bool MudarEscola => GetColumnValue<bool>("MudarEscola");
        public string MudarEscola1 => GetColumnValue<string>("MudarEscola1");
        public string MudarEscola2 => GetColumnValue<string>("MudarEscola2");
        public string MudarEscola3 => GetColumnValue<string>("MudarEscola3");
        public string MudarEscola4 => GetColumnValue<string>("MudarEscola4");
        public string MudarEscola5 => GetColumnValue<string>("MudarEscola5");
        /// <summary>Moral and religious education: 200 with a confession in EMRDesc, 300 none.</summary>
        public int EMRStatus => GetColumnValue<int>("EMRStatus");
        public string EMRDesc => GetColumnValue<string>("EMRDesc");
        public string NomeIrmao => GetColumnValue<string>("NomeIrmao");
        public string AnoEscolaridadeIrmao => GetColumnValue<string>("AnoEscolaridadeIrmao");
        public string IdadeIrmao => GetColumnValue<string>("IdadeIrmao");
        public string NomeEscolaIrmaoFrequenta => GetColumnValue<string>("NomeEscolaIrmaoFrequenta");
        public string Observacoes => GetColumnValue<string>("Observacoes");
    }

    /// <summary>A renewal of a basic-education enrolment.</summary>
    public partial class RenovacaoMatricula : RenovacaoRecord<RenovacaoMatricula>
    {
        public RenovacaoMatricula() { }
        public RenovacaoMatricula(object keyId) { LoadByKey(keyId); }
        public RenovacaoMatricula(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Schema is declared in the derived class, so RenovacaoMatricula and
        /// RenovacaoMatricula9ano each hold their own table, built by the shared base method.
        /// </summary>
        public static readonly TableSchema.Table Schema = BuildSchema("RenovacaoMatricula");
        public override TableSchema.Table GetSchema() => Schema;

        /// <summary>The second foreign language chosen (a Disciplina).</summary>
        public int Leii => GetColumnValue<int>("Leii");
        /// <summary>The school's own offer chosen (a Disciplina).</summary>
        public int IDAreaCurricular => GetColumnValue<int>("IDAreaCurricular");
    }

    /// <summary>A renewal of a 9th-year enrolment into secondary: course and choices ("disciplina#area").</summary>
    public partial class RenovacaoMatricula9ano : RenovacaoRecord<RenovacaoMatricula9ano>
    {
        public RenovacaoMatricula9ano() { }
        public RenovacaoMatricula9ano(object keyId) { LoadByKey(keyId); }
        public RenovacaoMatricula9ano(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = BuildSchema("RenovacaoMatricula9ano");
        public override TableSchema.Table GetSchema() => Schema;

        public int Id_Curso => GetColumnValue<int>("Id_Curso");
        public string CursoPretendido => GetColumnValue<string>("CursoPretendido");
        /// <summary>
        /// The ?? "" turns a NULL column into an empty string, so Le and Disc1 to Disc3 never
        /// return null; Id_Curso and CursoPretendido get no such default.
        /// </summary>
        public string Le => GetColumnValue<string>("Le") ?? "";
        public string Disc1 => GetColumnValue<string>("Disc1") ?? "";
        public string Disc2 => GetColumnValue<string>("Disc2") ?? "";
        public string Disc3 => GetColumnValue<string>("Disc3") ?? "";
        public bool TemIrmaosNasEscolasPretendidas => GetColumnValue<bool>("TemIrmaosNasEscolasPretendidas");
    }
}
