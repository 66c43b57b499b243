/*
 * SubSonic ActiveRecord classes for the tables that the secondary and vocational renewal forms
 * read, each property reading or writing one column by name. Classes with a full schema build
 * their TableSchema.Table once into a static Schema field that GetSchema returns. Two generic
 * bases take the derived type as their type argument and share schema builders and column
 * properties. RenovacaoMatriculaSecundarioRecord<T> serves the 10th and 12th year renewals, which
 * pass their key names in; PreMatriculasDisciplinasRecord<T> serves the chosen-subject tables,
 * which derive the key from the table name. The ActiveList collections hold many subject rows as
 * one list.
 */
using System;
using System.Data;
using SubSonic;

// Data-access classes the enrolment renewal forms read (Ident database).
namespace InovarDal.DALIDENT
{
    /// <summary>A student's secondary-school record (course and whether each year was passed); Activo marks the current one.</summary>
    public partial class HabilitacoesSecundario : ActiveRecord<HabilitacoesSecundario>
    {
        /// <summary>
        /// Empty constructor for a new record; the other two load one row, by key or by the value
        /// of a column.
        /// </summary>
        public HabilitacoesSecundario() { }
        public HabilitacoesSecundario(object keyId) { LoadByKey(keyId); }
        /// <summary>
        /// Loads the row where columnName equals columnValue, e.g. by Fk_Aluno to reach a student's
        /// record.
        /// </summary>
        public HabilitacoesSecundario(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Built once on first use of the type and shared by every instance through GetSchema.
        /// </summary>
        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            var table = new TableSchema.Table("HabilitacoesSecundario", DB.Provider);
            // Key first, Int32 with both flags set, like each key built in these schemas.
            table.AddColumn(Columns.Pk_HabilitacoesSecundario, DbType.Int32, true, true);
            table.AddColumn(Columns.Fk_Aluno, DbType.Int32);
            // The four flags are declared as Boolean in this order; a new flag column goes into
            // this list as well as into Columns.
            foreach (var c in new[] { Columns.Activo, Columns.Transita10Ano, Columns.Transita11Ano, Columns.Transita12Ano })
                table.AddColumn(c, DbType.Boolean);
            table.AddColumn(Columns.NomeCurriculo, DbType.String);
            return table;
        }

        public struct Columns
        {
            /// <summary>
            /// The schema and the properties use these constants, so each column name is written
            /// once.
            /// </summary>
            public const string Pk_HabilitacoesSecundario = "Pk_HabilitacoesSecundario", Fk_Aluno = "Fk_Aluno", Activo = "Activo", Transita10Ano = "Transita10Ano",
                Transita11Ano = "Transita11Ano", Transita12Ano = "Transita12Ano", NomeCurriculo = "NomeCurriculo";
        }

        /// <summary>
        /// Getter and setter go through the same constant as the schema's key column.
        /// </summary>
        public int Pk_HabilitacoesSecundario { get => GetColumnValue<int>(Columns.Pk_HabilitacoesSecundario); set => SetColumnValue(Columns.Pk_HabilitacoesSecundario, value); }
        public int Fk_Aluno { get => GetColumnValue<int>(Columns.Fk_Aluno); set => SetColumnValue(Columns.Fk_Aluno, value); }
        public bool Activo { get => GetColumnValue<bool>(Columns.Activo); set => SetColumnValue(Columns.Activo, value); }
        public bool Transita10Ano { get => GetColumnValue<bool>(Columns.Transita10Ano); set => SetColumnValue(Columns.Transita10Ano, value); }
        public bool Transita11Ano { get => GetColumnValue<bool>(Columns.Transita11Ano); set => SetColumnValue(Columns.Transita11Ano, value); }
        public bool Transita12Ano { get => GetColumnValue<bool>(Columns.Transita12Ano); set => SetColumnValue(Columns.Transita12Ano, value); }
        public string NomeCurriculo { get => GetColumnValue<string>(Columns.NomeCurriculo); set => SetColumnValue(Columns.NomeCurriculo, value); }
    }

    /// <summary>A vocational-course renewal answered for a student and school year.</summary>
    public partial class RenovacaoMatriculaVocPro : ActiveRecord<RenovacaoMatriculaVocPro>
    {
        /// <summary>
        /// The key goes through a Columns constant while the other columns use literal names;
        /// renaming one of those means editing both its getter and setter strings.
        /// </summary>
        public int Pk_RenovacaoMatriculaVocPro { get => GetColumnValue<int>(Columns.Pk_RenovacaoMatriculaVocPro); set => SetColumnValue(Columns.Pk_RenovacaoMatriculaVocPro, value); }
        /// <summary>
        /// Course as text, not as a key.
        /// </summary>
        public string Curso { get => GetColumnValue<string>("Curso"); set => SetColumnValue("Curso", value); }
        /// <summary>The moral and religious education chosen; EMRStatus 200 a confession, 300 none wanted.</summary>
        public string EMRDescricao { get => GetColumnValue<string>("EMRDescricao"); set => SetColumnValue("EMRDescricao", value); }
        public int EMRStatus { get => GetColumnValue<int>("EMRStatus"); set => SetColumnValue("EMRStatus", value); }
        public string Observacoes { get => GetColumnValue<string>("Observacoes"); set => SetColumnValue("Observacoes", value); }
    }
}

// Data-access classes the enrolment renewal forms read (basic/secondary database).
namespace InovarDal.DALENSINOBASICO
{
    public partial class Matricula
    {
        /// <summary>
        /// Read-only: there is no setter, so the value can only be loaded.
        /// </summary>
        public int Fk_EncarregadoEducacao => GetColumnValue<int>("Fk_EncarregadoEducacao");
    }

    public partial class Turma : ActiveRecord<Turma>
    {
        /// <summary>
        /// Read and written by literal name, beside Fk_Ano in the same Turma partial class.
        /// </summary>
        public int Fk_Curso { get => GetColumnValue<int>("Fk_Curso"); set => SetColumnValue("Fk_Curso", value); }
    }

    /// <summary>Columns of a secondary renewal (10th and 12th year forms): moral education, preferred subjects, change of school, sibling.</summary>
    public abstract partial class RenovacaoMatriculaSecundarioRecord<T> : ActiveRecord<T> where T : RenovacaoMatriculaSecundarioRecord<T>, new()
    {
        /// <summary>
        /// Takes the key name separately because it doesn't follow the table name: table
        /// "RenovacaoMatricula10ano" uses key "Pk_RenovacaoMatricula10".
        /// </summary>
        protected static TableSchema.Table BuildSchema(string tableName, string primaryKey)
        {
            var table = new TableSchema.Table(tableName, DB.Provider);
            // Key first, then the other columns grouped by type.
            table.AddColumn(primaryKey, DbType.Int32, true, true);
            // Columns are declared by type group, Int32 here, then Boolean, then String; a new
            // column must go into the list of its type and into Columns.
            foreach (var c in new[] { Columns.Fk_Matricula, Columns.EMRStatus })
                table.AddColumn(c, DbType.Int32);
            foreach (var c in new[] { Columns.MudarEscola, Columns.TemIrmaosNasEscolasPretendidas })
                table.AddColumn(c, DbType.Boolean);
            // Fourteen string columns, among them the choices Disc1 to Disc3 and the five
            // MudarEscola slots.
            foreach (var c in new[] { Columns.EMRDesc, Columns.Disc1, Columns.Disc2, Columns.Disc3, Columns.Observacoes, Columns.MudarEscola1, Columns.MudarEscola2, Columns.MudarEscola3,
                Columns.MudarEscola4, Columns.MudarEscola5, Columns.AnoEscolaridadeIrmao, Columns.NomeEscolaIrmaoFrequenta, Columns.IdadeIrmao, Columns.NomeIrmao })
                table.AddColumn(c, DbType.String);
            return table;
        }

        /// <summary>
        /// Nested in this base, so it doesn't clash with the Columns of RenovacaoRecord&lt;T&gt; in
        /// the same namespace; the 10th and 12th year classes reach it as Columns.
        /// </summary>
        public struct Columns
        {
            public const string Fk_Matricula = "Fk_Matricula", EMRStatus = "EMRStatus", EMRDesc = "EMRDesc", Disc1 = "Disc1", Disc2 = "Disc2", Disc3 = "Disc3",
                Observacoes = "Observacoes", MudarEscola = "MudarEscola", MudarEscola1 = "MudarEscola1", MudarEscola2 = "MudarEscola2", MudarEscola3 = "MudarEscola3",
                MudarEscola4 = "MudarEscola4", MudarEscola5 = "MudarEscola5", TemIrmaosNasEscolasPretendidas = "TemIrmaosNasEscolasPretendidas",
                AnoEscolaridadeIrmao = "AnoEscolaridadeIrmao", NomeEscolaIrmaoFrequenta = "NomeEscolaIrmaoFrequenta", IdadeIrmao = "IdadeIrmao", NomeIrmao = "NomeIrmao";
        }

        /// <summary>
        /// Int32 in the schema; 0 is read when the record is new and the column unset, as
        /// GetColumnValue&lt;int&gt; gives for a missing value.
        /// </summary>
        public int Fk_Matricula { get => GetColumnValue<int>(Columns.Fk_Matricula); set => SetColumnValue(Columns.Fk_Matricula, value); }
        /// <summary>Moral and religious education: 100 not asked, 200 a confession (EMRDesc), 300 none wanted.</summary>
        public int EMRStatus { get => GetColumnValue<int>(Columns.EMRStatus); set => SetColumnValue(Columns.EMRStatus, value); }
        public string EMRDesc { get => GetColumnValue<string>(Columns.EMRDesc); set => SetColumnValue(Columns.EMRDesc, value); }
        /// <summary>Preferred subjects in order, each "subject id#subject type".</summary>
        public string Disc1 { get => GetColumnValue<string>(Columns.Disc1); set => SetColumnValue(Columns.Disc1, value); }
        /// <summary>
        /// Same "subject id#subject type" form as Disc1.
        /// </summary>
        public string Disc2 { get => GetColumnValue<string>(Columns.Disc2); set => SetColumnValue(Columns.Disc2, value); }
        public string Disc3 { get => GetColumnValue<string>(Columns.Disc3); set => SetColumnValue(Columns.Disc3, value); }
        public string Observacoes { get => GetColumnValue<string>(Columns.Observacoes); set => SetColumnValue(Columns.Observacoes, value); }
        public bool MudarEscola { get => GetColumnValue<bool>(Columns.MudarEscola); set => SetColumnValue(Columns.MudarEscola, value); }
        /// <summary>
        /// Five text slots, MudarEscola1 to MudarEscola5, sit beside the MudarEscola flag.
        /// </summary>
        public string MudarEscola1 { get => GetColumnValue<string>(Columns.MudarEscola1); set => SetColumnValue(Columns.MudarEscola1, value); }
        public string MudarEscola2 { get => GetColumnValue<string>(Columns.MudarEscola2); set => SetColumnValue(Columns.MudarEscola2, value); }
        public string MudarEscola3 { get => GetColumnValue<string>(Columns.MudarEscola3); set => SetColumnValue(Columns.MudarEscola3, value); }
        public string MudarEscola4 { get => GetColumnValue<string>(Columns.MudarEscola4); set => SetColumnValue(Columns.MudarEscola4, value); }
        public string MudarEscola5 { get => GetColumnValue<string>(Columns.MudarEscola5); set => SetColumnValue(Columns.MudarEscola5, value); }
        /// <summary>
        /// Boolean in the schema, next to MudarEscola.
        /// </summary>
        public bool TemIrmaosNasEscolasPretendidas { get => GetColumnValue<bool>(Columns.TemIrmaosNasEscolasPretendidas); set => SetColumnValue(Columns.TemIrmaosNasEscolasPretendidas, value); }
        public string AnoEscolaridadeIrmao { get => GetColumnValue<string>(Columns.AnoEscolaridadeIrmao); set => SetColumnValue(Columns.AnoEscolaridadeIrmao, value); }
        public string NomeEscolaIrmaoFrequenta { get => GetColumnValue<string>(Columns.NomeEscolaIrmaoFrequenta); set => SetColumnValue(Columns.NomeEscolaIrmaoFrequenta, value); }
        public string IdadeIrmao { get => GetColumnValue<string>(Columns.IdadeIrmao); set => SetColumnValue(Columns.IdadeIrmao, value); }
        public string NomeIrmao { get => GetColumnValue<string>(Columns.NomeIrmao); set => SetColumnValue(Columns.NomeIrmao, value); }
    }

    public partial class RenovacaoMatricula10ano : RenovacaoMatriculaSecundarioRecord<RenovacaoMatricula10ano>
    {
        /// <summary>
        /// New record; the other two constructors load one row by key or by the value of a column.
        /// </summary>
        public RenovacaoMatricula10ano() { }
        public RenovacaoMatricula10ano(object keyId) { LoadByKey(keyId); }
        public RenovacaoMatricula10ano(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Passes "Pk_RenovacaoMatricula10" as the key, the same literal the Pk property below
        /// reads; change both together.
        /// </summary>
        public static readonly TableSchema.Table Schema = BuildSchema("RenovacaoMatricula10ano", "Pk_RenovacaoMatricula10");
        public override TableSchema.Table GetSchema() => Schema;

        /// <summary>
        /// Reads the key by the literal passed to BuildSchema above.
        /// </summary>
        public int Pk_RenovacaoMatricula10 { get => GetColumnValue<int>("Pk_RenovacaoMatricula10"); set => SetColumnValue("Pk_RenovacaoMatricula10", value); }
    }

    public partial class RenovacaoMatricula12ano : RenovacaoMatriculaSecundarioRecord<RenovacaoMatricula12ano>
    {
        /// <summary>
        /// New record; the other two constructors load by key or by column.
        /// </summary>
        public RenovacaoMatricula12ano() { }
        public RenovacaoMatricula12ano(object keyId) { LoadByKey(keyId); }
        public RenovacaoMatricula12ano(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Same pattern for the 12th year, with the key "Pk_RenovacaoMatricula12".
        /// </summary>
        public static readonly TableSchema.Table Schema = BuildSchema("RenovacaoMatricula12ano", "Pk_RenovacaoMatricula12");
        public override TableSchema.Table GetSchema() => Schema;

        /// <summary>
        /// Reads the key by the literal passed to BuildSchema above; change both together.
        /// </summary>
        public int Pk_RenovacaoMatricula12 { get => GetColumnValue<int>("Pk_RenovacaoMatricula12"); set => SetColumnValue("Pk_RenovacaoMatricula12", value); }
    }

    /// <summary>Columns of a subject chosen in a secondary renewal (one row per subject, option group and type).</summary>
    public abstract partial class PreMatriculasDisciplinasRecord<T> : ActiveRecord<T> where T : PreMatriculasDisciplinasRecord<T>, new()
    {
        /// <summary>
        /// Key from the table name: "PreMatriculasDisciplinas12ano" gives
        /// "Pk_PreMatriculasDisciplinas12ano".
        /// </summary>
        protected static TableSchema.Table BuildSchema(string tableName)
        {
            var table = new TableSchema.Table(tableName, DB.Provider);
            table.AddColumn("Pk_" + tableName, DbType.Int32, true, true);
            // All five non-key columns are Int32, declared in this order.
            foreach (var c in new[] { Columns.Fk_RenovacaoMatricula, Columns.Fk_Disciplina, Columns.Fk_GrupoOpcaoDisciplinar, Columns.Fk_TipoDisciplina, Columns.AnoEscolarMatriculaDisciplina })
                table.AddColumn(c, DbType.Int32);
            return table;
        }

        /// <summary>
        /// Shared by schema and properties, so each name is written once.
        /// </summary>
        public struct Columns
        {
            public const string Fk_RenovacaoMatricula = "Fk_RenovacaoMatricula", Fk_Disciplina = "Fk_Disciplina", Fk_GrupoOpcaoDisciplinar = "Fk_GrupoOpcaoDisciplinar",
                Fk_TipoDisciplina = "Fk_TipoDisciplina", AnoEscolarMatriculaDisciplina = "AnoEscolarMatriculaDisciplina";
        }

        /// <summary>
        /// Ties the subject row to its renewal by that key value.
        /// </summary>
        public int Fk_RenovacaoMatricula { get => GetColumnValue<int>(Columns.Fk_RenovacaoMatricula); set => SetColumnValue(Columns.Fk_RenovacaoMatricula, value); }
        public int Fk_Disciplina { get => GetColumnValue<int>(Columns.Fk_Disciplina); set => SetColumnValue(Columns.Fk_Disciplina, value); }
        public int Fk_GrupoOpcaoDisciplinar { get => GetColumnValue<int>(Columns.Fk_GrupoOpcaoDisciplinar); set => SetColumnValue(Columns.Fk_GrupoOpcaoDisciplinar, value); }
        public int Fk_TipoDisciplina { get => GetColumnValue<int>(Columns.Fk_TipoDisciplina); set => SetColumnValue(Columns.Fk_TipoDisciplina, value); }
        /// <summary>The school year (10, 11, 12) the subject is chosen for.</summary>
        public int AnoEscolarMatriculaDisciplina { get => GetColumnValue<int>(Columns.AnoEscolarMatriculaDisciplina); set => SetColumnValue(Columns.AnoEscolarMatriculaDisciplina, value); }
    }

    public partial class PreMatriculasDisciplinas10ano : PreMatriculasDisciplinasRecord<PreMatriculasDisciplinas10ano>
    {
        /// <summary>
        /// Each derived type holds its own Schema; the 10th and 12th year subject tables differ
        /// only by name.
        /// </summary>
        public static readonly TableSchema.Table Schema = BuildSchema("PreMatriculasDisciplinas10ano");
        public override TableSchema.Table GetSchema() => Schema;
    }

    public partial class PreMatriculasDisciplinas10anoCollection : ActiveList<PreMatriculasDisciplinas10ano, PreMatriculasDisciplinas10anoCollection> { }

    public partial class PreMatriculasDisciplinas12ano : PreMatriculasDisciplinasRecord<PreMatriculasDisciplinas12ano>
    {
        /// <summary>
        /// Same builder as the 10th year, with its own table name and derived key.
        /// </summary>
        public static readonly TableSchema.Table Schema = BuildSchema("PreMatriculasDisciplinas12ano");
        public override TableSchema.Table GetSchema() => Schema;
    }

    public partial class PreMatriculasDisciplinas12anoCollection : ActiveList<PreMatriculasDisciplinas12ano, PreMatriculasDisciplinas12anoCollection> { }
}
