/*
 * Adds column-backed properties to SubSonic ActiveRecord classes of the Ident and vocational
 * databases. Each property reads its column by name through GetColumnValue, and the read-write
 * ones store through SetColumnValue. The vocational IdentAluno and Turma declare their own table
 * schemas. Each schema is built once into a static field that GetSchema returns, and the keyed
 * constructors load a row by key.
 */
using System;
using System.Data;
using SubSonic;

namespace InovarDal.DALIDENT
{
    public partial class IdentAluno
    {
        /// <summary>The parish of birth (Freguesias_Misi).</summary>
        public int Id_Naturalidade => GetColumnValue<int>("Id_Naturalidade");
        /// <summary>The identity document's type (TipoIdentificacaoEnum).</summary>
        public int Id_TipoDocIdent => GetColumnValue<int>("Id_TipoDocIdent");
    }

    public partial class Escola
    {
        /// <summary>The school organises its year in semesters instead of terms.</summary>
        public bool UsaSemestres => GetColumnValue<bool>("UsaSemestres");
    }

    /// <summary>A teacher.</summary>
    public partial class Professor : ActiveRecord<Professor>
    {
        /// <summary>
        /// Settable, unlike the read-only additions above; the timetable code shows this short name
        /// in lesson cells.
        /// </summary>
        public string NomeReduzido { get => GetColumnValue<string>("NomeReduzido"); set => SetColumnValue("NomeReduzido", value); }
    }
}

namespace InovarProfissionalDAL.DALIDENT
{
    /// <summary>The student's identification (Ident database), as the vocational library reads it.</summary>
    public partial class IdentAluno : ActiveRecord<IdentAluno>
    {
        public IdentAluno() { }
        /// <summary>
        /// Loads the row whose key is keyId at construction; the parameterless form leaves an empty
        /// record.
        /// </summary>
        public IdentAluno(object keyId) { LoadByKey(keyId); }

        /// <summary>
        /// Built once when the type is initialised and shared by every instance through GetSchema.
        /// </summary>
        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            // Uses the provider from InovarDal.DALIDENT, the namespace of the other IdentAluno, so
            // both classes read the same Ident database.
            var table = new TableSchema.Table("IdentAluno", InovarDal.DALIDENT.DB.Provider);
            table.AddColumn("Pk_IdentAluno", DbType.Int32, true, true);
            return table;
        }

        /// <summary>
        /// Nome and the other read-only columns below are not declared in BuildSchema, which adds
        /// only Pk_IdentAluno; they are read by name through GetColumnValue.
        /// </summary>
        public string Nome => GetColumnValue<string>("Nome");
        public DateTime Nascimento => GetColumnValue<DateTime>("Nascimento");
        public int Id_Naturalidade => GetColumnValue<int>("Id_Naturalidade");
        public int Id_TipoDocIdent => GetColumnValue<int>("Id_TipoDocIdent");
        public string OutroDocIdent => GetColumnValue<string>("OutroDocIdent");
        public string Mae => GetColumnValue<string>("Mae");
        public string Pai => GetColumnValue<string>("Pai");
    }
}

namespace InovarProfissionalDAL.DAL
{
    public partial class Matricula
    {
        /// <summary>The guardian (EncarregadoEducacao of the Ident database).</summary>
        public int EncarregadoEducacao => GetColumnValue<int>("EncarregadoEducacao");
    }

    public partial class Configuracao
    {
        /// <summary>Class names show the curricular year as 1, 2, 3 (else as 10, 11, 12).</summary>
        public bool AnoCurricular123 => GetColumnValue<bool>("AnoCurricular123");
        public bool OrdemNaturalModulos => GetColumnValue<bool>("OrdemNaturalModulos");
    }

    /// <summary>A vocational class.</summary>
    public partial class Turma : ActiveRecord<Turma>
    {
        public Turma() { }
        public Turma(object keyId) { LoadByKey(keyId); }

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

        /// <summary>
        /// Column names are kept here as constants so the schema and the properties below use the
        /// same strings.
        /// </summary>
        public struct Columns
        {
            public const string Pk_Turma = "Pk_Turma", Designacao = "Designacao", Fk_Ano = "Fk_Ano", AnoLectivo = "AnoLectivo";
        }

        /// <summary>
        /// These three properties read and write columns declared in BuildSchema.
        /// </summary>
        public string Designacao { get => GetColumnValue<string>(Columns.Designacao); set => SetColumnValue(Columns.Designacao, value); }
        public int Fk_Ano { get => GetColumnValue<int>(Columns.Fk_Ano); set => SetColumnValue(Columns.Fk_Ano, value); }
        public int AnoLectivo { get => GetColumnValue<int>(Columns.AnoLectivo); set => SetColumnValue(Columns.AnoLectivo, value); }
        /// <summary>The class's extra settings (JSON, read through DadosExtraTurmaProfissionalService).</summary>
        public string DadosExtra => GetColumnValue<string>("DadosExtra");
    }
}
