/*
 * Maps tables for enrolments, classes, subjects, school report texts, students, year levels,
 * questionnaires and MISI place names onto SubSonic ActiveRecord classes. Each class with a Schema
 * field builds its TableSchema.Table once, in a static field initializer that runs when the type
 * is first used. GetSchema returns that same instance, so every record of a type shares one
 * schema. Properties read and write through GetColumnValue and SetColumnValue by column name,
 * taken from the nested Columns struct where there is one. Matricula, IdentAluno and
 * RenovacaoMatricula only add column properties to their classes.
 */
using System;
using System.Data;
using SubSonic;

// Data-access classes the enrolment renewal forms read (basic, Ident and MISI databases).
namespace InovarDal.DALENSINOBASICO
{
    public partial class Matricula
    {
        /// <summary>The school year level (NomeAnoEscolar id) of the enrolment.</summary>
        public int Fk_Nivel { get => GetColumnValue<int>("Fk_Nivel"); set => SetColumnValue("Fk_Nivel", value); }
        /// <summary>The final result in words (Transita, Aprovado, Retido...).</summary>
        public string TransitaExtenso { get => GetColumnValue<string>("TransitaExtenso"); set => SetColumnValue("TransitaExtenso", value); }
        /// <summary>
        /// Read as bool through GetColumnValue&lt;bool&gt;. Like Fk_Nivel and TransitaExtenso, it
        /// names its column by a literal string, so getter and setter must both change if the
        /// column is renamed.
        /// </summary>
        public bool AlunoComNEE { get => GetColumnValue<bool>("AlunoComNEE"); set => SetColumnValue("AlunoComNEE", value); }
    }

    /// <summary>A class of the regular school.</summary>
    public partial class Turma : ActiveRecord<Turma>
    {
        /// <summary>
        /// Creates an empty record with no row loaded; its columns are filled through the
        /// properties.
        /// </summary>
        public Turma() { }
        /// <summary>
        /// Loads the row whose primary key, Pk_Turma, equals keyId.
        /// </summary>
        public Turma(object keyId) { LoadByKey(keyId); }
        /// <summary>
        /// Loads a row by a column other than the key: the one named columnName, matched against
        /// columnValue.
        /// </summary>
        public Turma(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Built once on first use of Turma; GetSchema returns this single instance, so a change
        /// made to it is seen by every Turma record.
        /// </summary>
        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        /// <summary>
        /// Declares the table against the provider DB.Provider gives when the schema is built, and
        /// lists only the columns this class maps.
        /// </summary>
        private static TableSchema.Table BuildSchema()
        {
            // The table name passed here must match the database table; the column names below are
            // checked the same way.
            var table = new TableSchema.Table("Turma", DB.Provider);
            table.AddColumn(Columns.Pk_Turma, DbType.Int32, true, true);
            table.AddColumn(Columns.Designacao, DbType.String);
            table.AddColumn(Columns.AnoLectivo, DbType.Int32);
            return table;
        }

        /// <summary>
        /// The constants keep BuildSchema and the properties on identical strings; a new column
        /// needs its constant here, an AddColumn call and a property.
        /// </summary>
        public struct Columns
        {
            public const string Pk_Turma = "Pk_Turma", Designacao = "Designacao", AnoLectivo = "AnoLectivo";
        }

        public int Pk_Turma { get => GetColumnValue<int>(Columns.Pk_Turma); set => SetColumnValue(Columns.Pk_Turma, value); }
        public string Designacao { get => GetColumnValue<string>(Columns.Designacao); set => SetColumnValue(Columns.Designacao, value); }
        public int AnoLectivo { get => GetColumnValue<int>(Columns.AnoLectivo); set => SetColumnValue(Columns.AnoLectivo, value); }
        /// <summary>The class's extra settings (JSON, read through DadosExtraTurmaService).</summary>
        public string DadosExtra => GetColumnValue<string>("DadosExtra");
    }

    /// <summary>A subject of the regular school.</summary>
    public partial class Disciplina : ActiveRecord<Disciplina>
    {
        public Disciplina() { }
        /// <summary>
        /// Loads the row whose primary key, Pk_Disciplina, equals keyId.
        /// </summary>
        public Disciplina(object keyId) { LoadByKey(keyId); }

        /// <summary>
        /// The same one-time schema pattern as Turma, shared by all Disciplina records.
        /// </summary>
        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        /// <summary>
        /// Maps only the key and NomeExtenso, the subject's full name.
        /// </summary>
        private static TableSchema.Table BuildSchema()
        {
            var table = new TableSchema.Table("Disciplina", DB.Provider);
            table.AddColumn(Columns.Pk_Disciplina, DbType.Int32, true, true);
            table.AddColumn(Columns.NomeExtenso, DbType.String);
            return table;
        }

        public struct Columns
        {
            public const string Pk_Disciplina = "Pk_Disciplina", NomeExtenso = "NomeExtenso";
        }

        public int Pk_Disciplina { get => GetColumnValue<int>(Columns.Pk_Disciplina); set => SetColumnValue(Columns.Pk_Disciplina, value); }
        public string NomeExtenso { get => GetColumnValue<string>(Columns.NomeExtenso); set => SetColumnValue(Columns.NomeExtenso, value); }
    }

    /// <summary>The regular school's report texts (one row a school).</summary>
    public partial class Configuracao : ActiveRecord<Configuracao>
    {
        public Configuracao() { }
        public Configuracao(object keyId) { LoadByKey(keyId); }
        /// <summary>
        /// Loads by any single column; passing Columns.Fk_Escola and a school id looks up that
        /// school's row.
        /// </summary>
        public Configuracao(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        /// <summary>
        /// Maps the key, the school key and the three report texts.
        /// </summary>
        private static TableSchema.Table BuildSchema()
        {
            var table = new TableSchema.Table("Configuracao", DB.Provider);
            table.AddColumn(Columns.Pk_Configuracao, DbType.Int32, true, true);
            table.AddColumn(Columns.Fk_Escola, DbType.Int32);
            // The three texts are all String columns, so one loop adds them. A new text column
            // needs its constant both in Columns and in this array.
            foreach (var c in new[] { Columns.TextoTopoBoletim, Columns.TituloRodape, Columns.TextoRodapeBoletimMatriculas })
                table.AddColumn(c, DbType.String);
            return table;
        }

        public struct Columns
        {
            /// <summary>
            /// The strings must equal the database column names, since GetColumnValue looks them up
            /// by name.
            /// </summary>
            public const string Pk_Configuracao = "Pk_Configuracao", Fk_Escola = "Fk_Escola", TextoTopoBoletim = "TextoTopoBoletim",
                TituloRodape = "TituloRodape", TextoRodapeBoletimMatriculas = "TextoRodapeBoletimMatriculas";
        }

        /// <summary>
        /// Fk_Escola links the texts to their school, one row per school.
        /// </summary>
        public int Fk_Escola { get => GetColumnValue<int>(Columns.Fk_Escola); set => SetColumnValue(Columns.Fk_Escola, value); }
        public string TextoTopoBoletim { get => GetColumnValue<string>(Columns.TextoTopoBoletim); set => SetColumnValue(Columns.TextoTopoBoletim, value); }
        public string TituloRodape { get => GetColumnValue<string>(Columns.TituloRodape); set => SetColumnValue(Columns.TituloRodape, value); }
        public string TextoRodapeBoletimMatriculas { get => GetColumnValue<string>(Columns.TextoRodapeBoletimMatriculas); set => SetColumnValue(Columns.TextoRodapeBoletimMatriculas, value); }
        /// <summary>First-cycle classes keep their support plans (PDAs) per subject.</summary>
        public bool PDAsPriCicloPorDisciplina => GetColumnValue<bool>("PDAsPriCicloPorDisciplina");
    }
}

namespace InovarDal.DALIDENT
{
    public partial class IdentAluno
    {
        /// <summary>
        /// IdentAluno's properties name their columns by literal strings, with no Columns struct,
        /// so the spelling and case in each getter and setter must match the database, as with
        /// TELEFONE1.
        /// </summary>
        public int Id_Codigo_Postal { get => GetColumnValue<int>("Id_Codigo_Postal"); set => SetColumnValue("Id_Codigo_Postal", value); }
        public string Residencia { get => GetColumnValue<string>("Residencia"); set => SetColumnValue("Residencia", value); }
        public string TELEFONE1 { get => GetColumnValue<string>("TELEFONE1"); set => SetColumnValue("TELEFONE1", value); }
        public string Telemovel { get => GetColumnValue<string>("Telemovel"); set => SetColumnValue("Telemovel", value); }
        public string Email { get => GetColumnValue<string>("Email"); set => SetColumnValue("Email", value); }
        /// <summary>The number of the identification document.</summary>
        public string OutroDocIdent { get => GetColumnValue<string>("OutroDocIdent"); set => SetColumnValue("OutroDocIdent", value); }
        /// <summary>
        /// A non-nullable DateTime; when the document may have no expiry date stored, check
        /// ValidadeDocIdentHasValue before relying on this value.
        /// </summary>
        public DateTime ValidadeDocIdent { get => GetColumnValue<DateTime>("ValidadeDocIdent"); set => SetColumnValue("ValidadeDocIdent", value); }
        /// <summary>
        /// Reads the same column as DateTime?, so a stored null gives false rather than a date.
        /// </summary>
        public bool ValidadeDocIdentHasValue => GetColumnValue<DateTime?>("ValidadeDocIdent").HasValue;
        public string Pai { get => GetColumnValue<string>("Pai"); set => SetColumnValue("Pai", value); }
        public string Mae { get => GetColumnValue<string>("Mae"); set => SetColumnValue("Mae", value); }
        /// <summary>The tax number (0 when none).</summary>
        public int NFiscal { get => GetColumnValue<int>("NFiscal"); set => SetColumnValue("NFiscal", value); }
        /// <summary>The social security number.</summary>
        public string SubsidioNumero { get => GetColumnValue<string>("SubsidioNumero"); set => SetColumnValue("SubsidioNumero", value); }
        /// <summary>
        /// Place of birth as three int keys: district, municipality and parish.
        /// </summary>
        public int Fk_DistritoNaturalidade { get => GetColumnValue<int>("Fk_DistritoNaturalidade"); set => SetColumnValue("Fk_DistritoNaturalidade", value); }
        public int Fk_ConcelhoNaturalidade { get => GetColumnValue<int>("Fk_ConcelhoNaturalidade"); set => SetColumnValue("Fk_ConcelhoNaturalidade", value); }
        public int Fk_FreguesiaNaturalidade { get => GetColumnValue<int>("Fk_FreguesiaNaturalidade"); set => SetColumnValue("Fk_FreguesiaNaturalidade", value); }
    }

    /// <summary>A school year level (1º ano, 10º ano...) and the teaching level it belongs to.</summary>
    public partial class NomeAnoEscolar : ActiveRecord<NomeAnoEscolar>
    {
        public NomeAnoEscolar() { }
        /// <summary>
        /// Loads the year level whose Pk_NomeAnoEscolar equals keyId.
        /// </summary>
        public NomeAnoEscolar(object keyId) { LoadByKey(keyId); }

        /// <summary>
        /// Built once, like the other schemas; there is no LoadByParam constructor here, so lookups
        /// go by key.
        /// </summary>
        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            // Maps the key, the teaching-level key and two names: Designacao, and
            // NomeAbreviadoParaTurma for the short form.
            var table = new TableSchema.Table("NomeAnoEscolar", DB.Provider);
            table.AddColumn(Columns.Pk_NomeAnoEscolar, DbType.Int32, true, true);
            table.AddColumn(Columns.Fk_NivelEnsino, DbType.Int32);
            table.AddColumn(Columns.Designacao, DbType.String);
            table.AddColumn(Columns.NomeAbreviadoParaTurma, DbType.String);
            return table;
        }

        public struct Columns
        {
            public const string Pk_NomeAnoEscolar = "Pk_NomeAnoEscolar", Fk_NivelEnsino = "Fk_NivelEnsino", Designacao = "Designacao", NomeAbreviadoParaTurma = "NomeAbreviadoParaTurma";
        }

        public int Pk_NomeAnoEscolar { get => GetColumnValue<int>(Columns.Pk_NomeAnoEscolar); set => SetColumnValue(Columns.Pk_NomeAnoEscolar, value); }
        /// <summary>
        /// Fk_NivelEnsino groups year levels under their teaching level.
        /// </summary>
        public int Fk_NivelEnsino { get => GetColumnValue<int>(Columns.Fk_NivelEnsino); set => SetColumnValue(Columns.Fk_NivelEnsino, value); }
        public string Designacao { get => GetColumnValue<string>(Columns.Designacao); set => SetColumnValue(Columns.Designacao, value); }
        public string NomeAbreviadoParaTurma { get => GetColumnValue<string>(Columns.NomeAbreviadoParaTurma); set => SetColumnValue(Columns.NomeAbreviadoParaTurma, value); }
    }

    /// <summary>The vocational-course choice a family saved for a student in a school year.</summary>
    public partial class RenovacaoMatriculaVocPro : ActiveRecord<RenovacaoMatriculaVocPro>
    {
        public RenovacaoMatriculaVocPro() { }
        public RenovacaoMatriculaVocPro(object keyId) { LoadByKey(keyId); }
        /// <summary>
        /// Loads by a single column, for example Columns.Fk_Aluno; a choice tied to a student and a
        /// year needs both Fk_Aluno and AnoLetivo to tell it apart.
        /// </summary>
        public RenovacaoMatriculaVocPro(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            // Maps the key, the student, the school year and the time of the last change.
            var table = new TableSchema.Table("RenovacaoMatriculaVocPro", DB.Provider);
            table.AddColumn(Columns.Pk_RenovacaoMatriculaVocPro, DbType.Int32, true, true);
            table.AddColumn(Columns.Fk_Aluno, DbType.Int32);
            table.AddColumn(Columns.AnoLetivo, DbType.Int32);
            table.AddColumn(Columns.ModifiedOn, DbType.DateTime);
            return table;
        }

        public struct Columns
        {
            public const string Pk_RenovacaoMatriculaVocPro = "Pk_RenovacaoMatriculaVocPro", Fk_Aluno = "Fk_Aluno", AnoLetivo = "AnoLetivo", ModifiedOn = "ModifiedOn";
        }

        public int Fk_Aluno { get => GetColumnValue<int>(Columns.Fk_Aluno); set => SetColumnValue(Columns.Fk_Aluno, value); }
        public int AnoLetivo { get => GetColumnValue<int>(Columns.AnoLetivo); set => SetColumnValue(Columns.AnoLetivo, value); }
        /// <summary>
        /// Mapped as DbType.DateTime; a caller that sets other columns decides whether to set this
        /// one too.
        /// </summary>
        public DateTime ModifiedOn { get => GetColumnValue<DateTime>(Columns.ModifiedOn); set => SetColumnValue(Columns.ModifiedOn, value); }
    }

    public partial class RenovacaoMatriculaVocProCollection : ActiveList<RenovacaoMatriculaVocPro, RenovacaoMatriculaVocProCollection> { }

    /// <summary>A student's answers to the enrolment questionnaire of a school year (JSON).</summary>
    public partial class PreMatricula : ActiveRecord<PreMatricula>
    {
        public PreMatricula() { }
        /// <summary>
        /// Loads the questionnaire row whose Pk_PreMatricula equals keyId.
        /// </summary>
        public PreMatricula(object keyId) { LoadByKey(keyId); }

        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            // Maps the key, the student, the school year and the answers.
            var table = new TableSchema.Table("PreMatricula", DB.Provider);
            table.AddColumn(Columns.Pk_PreMatricula, DbType.Int32, true, true);
            table.AddColumn(Columns.Fk_Aluno, DbType.Int32);
            table.AddColumn(Columns.AnoLetivo, DbType.Int32);
            // The answers are kept as one String column; turning the JSON into values is left to
            // the code that reads Respostas.
            table.AddColumn(Columns.Respostas, DbType.String);
            return table;
        }

        public struct Columns
        {
            public const string Pk_PreMatricula = "Pk_PreMatricula", Fk_Aluno = "Fk_Aluno", AnoLetivo = "AnoLetivo", Respostas = "Respostas";
        }

        /// <summary>
        /// Fk_Aluno and AnoLetivo together place a student's answers within a school year.
        /// </summary>
        public int Fk_Aluno { get => GetColumnValue<int>(Columns.Fk_Aluno); set => SetColumnValue(Columns.Fk_Aluno, value); }
        public int AnoLetivo { get => GetColumnValue<int>(Columns.AnoLetivo); set => SetColumnValue(Columns.AnoLetivo, value); }
        /// <summary>
        /// Assigning Respostas replaces the whole JSON text at once; a single answer can't be
        /// changed on its own here.
        /// </summary>
        public string Respostas { get => GetColumnValue<string>(Columns.Respostas); set => SetColumnValue(Columns.Respostas, value); }
    }
}

namespace InovarDal.DALMISI
{
    /// <summary>A district (MISI codes).</summary>
    public partial class Distritos_Misi : ActiveRecord<Distritos_Misi>
    {
        public Distritos_Misi() { }
        /// <summary>
        /// Loads the district whose Pk_Distritos_Misi equals keyId.
        /// </summary>
        public Distritos_Misi(object keyId) { LoadByKey(keyId); }

        /// <summary>
        /// Built by MisiNomes.Build, so the key column is Pk_Distritos_Misi and the name column is
        /// Distrito.
        /// </summary>
        public static readonly TableSchema.Table Schema = MisiNomes.Build("Distritos_Misi", "Distrito");
        public override TableSchema.Table GetSchema() => Schema;

        /// <summary>
        /// The name column given to MisiNomes.Build must match the string used here, or the
        /// property reads a column the schema doesn't contain.
        /// </summary>
        public string Distrito { get => GetColumnValue<string>("Distrito"); set => SetColumnValue("Distrito", value); }
    }

    /// <summary>A municipality (MISI codes).</summary>
    public partial class Concelhos_Misi : ActiveRecord<Concelhos_Misi>
    {
        public Concelhos_Misi() { }
        public Concelhos_Misi(object keyId) { LoadByKey(keyId); }

        /// <summary>
        /// The key column is Pk_Concelhos_Misi and the name column is Concelho.
        /// </summary>
        public static readonly TableSchema.Table Schema = MisiNomes.Build("Concelhos_Misi", "Concelho");
        public override TableSchema.Table GetSchema() => Schema;

        public string Concelho { get => GetColumnValue<string>("Concelho"); set => SetColumnValue("Concelho", value); }
    }

    /// <summary>A parish (MISI codes).</summary>
    public partial class Freguesias_Misi : ActiveRecord<Freguesias_Misi>
    {
        public Freguesias_Misi() { }
        public Freguesias_Misi(object keyId) { LoadByKey(keyId); }

        /// <summary>
        /// The key column is Pk_Freguesias_Misi and the name column is Freguesia.
        /// </summary>
        public static readonly TableSchema.Table Schema = MisiNomes.Build("Freguesias_Misi", "Freguesia");
        public override TableSchema.Table GetSchema() => Schema;

        /// <summary>
        /// Reads the parish name by the same string passed to MisiNomes.Build above.
        /// </summary>
        public string Freguesia { get => GetColumnValue<string>("Freguesia"); set => SetColumnValue("Freguesia", value); }
    }

    /// <summary>Schema of a MISI name table: key Pk_{table} and the name.</summary>
    internal static class MisiNomes
    {
        /// <summary>
        /// Builds the key column's name from the table name: Freguesias_Misi gives
        /// Pk_Freguesias_Misi. A MISI table whose key does not follow this pattern cannot use the
        /// helper.
        /// </summary>
        internal static TableSchema.Table Build(string tableName, string nameColumn)
        {
            var table = new TableSchema.Table(tableName, DB.Provider);
            // The key column is added first, with the same flags the other schemas pass for their
            // keys, followed by the single String name column.
            table.AddColumn("Pk_" + tableName, DbType.Int32, true, true);
            table.AddColumn(nameColumn, DbType.String);
            return table;
        }
    }
}

namespace InovarDal.DALENSINOBASICO
{
    public partial class RenovacaoMatricula
    {
        /// <summary>The postal code the family gave with the renewal.</summary>
        public int IDCodigoPostal { get => GetColumnValue<int>("IDCodigoPostal"); set => SetColumnValue("IDCodigoPostal", value); }
        /// <summary>
        /// Read and written by its literal column name through GetColumnValue&lt;bool&gt;, like
        /// IDCodigoPostal above.
        /// </summary>
        public bool TemIrmaosNasEscolasPretendidas { get => GetColumnValue<bool>("TemIrmaosNasEscolasPretendidas"); set => SetColumnValue("TemIrmaosNasEscolasPretendidas", value); }
    }
}
