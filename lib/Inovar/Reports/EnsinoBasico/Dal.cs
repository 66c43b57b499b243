/*
 * SubSonic ActiveRecord mappings of the regular-education and identification tables used by the
 * reports. AvaliacaoMatriculaTurma, AvaliacaoMatricula and Professor each build their table schema
 * once into a static field and name their columns in a nested Columns struct. They read and write
 * values through GetColumnValue and SetColumnValue using those names. Turma gains a property whose
 * name differs from its column, and NomeAnoEscolar gains a constructor that loads by column.
 */
using System;
using System.Data;
using SubSonic;

namespace InovarDal.DALENSINOBASICO
{
    /// <summary>A class of the regular education.</summary>
    public partial class Turma : ActiveRecord<Turma>
    {
        /// <summary>The class director (column Fk_DirectorTurma).</summary>
        public int Fk_ProfessorDirectorTurma { get => GetColumnValue<int>("Fk_DirectorTurma"); set => SetColumnValue("Fk_DirectorTurma", value); }
    }

    /// <summary>The link between an enrolment in a class and its stored evaluation (AvaliacaoMatricula).</summary>
    public partial class AvaliacaoMatriculaTurma : ActiveRecord<AvaliacaoMatriculaTurma>
    {
        /// <summary>
        /// Creates an empty record, one loaded by its primary key, or one loaded by a column name
        /// and value, e.g. (Columns.Fk_Matricula, 42).
        /// </summary>
        public AvaliacaoMatriculaTurma() { }
        public AvaliacaoMatriculaTurma(object keyId) { LoadByKey(keyId); }
        public AvaliacaoMatriculaTurma(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Built once when the type is first used; GetSchema returns this same object for every
        /// instance.
        /// </summary>
        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            var table = new TableSchema.Table("AvaliacaoMatriculaTurma", DB.Provider);
            // The key column is the only one added with the two extra flags; the other three are
            // plain Int32 columns.
            table.AddColumn(Columns.Pk_AvaliacaoMatriculaTurma, DbType.Int32, true, true);
            table.AddColumn(Columns.Fk_Matricula, DbType.Int32);
            table.AddColumn(Columns.Fk_Turma, DbType.Int32);
            table.AddColumn(Columns.Fk_AvaliacaoMatricula, DbType.Int32);
            return table;
        }

        /// <summary>
        /// The column names live here once, so BuildSchema and the properties cannot disagree;
        /// renaming a column means changing only these constants.
        /// </summary>
        public struct Columns
        {
            public const string Pk_AvaliacaoMatriculaTurma = "Pk_AvaliacaoMatriculaTurma", Fk_Matricula = "Fk_Matricula", Fk_Turma = "Fk_Turma", Fk_AvaliacaoMatricula = "Fk_AvaliacaoMatricula";
        }

        /// <summary>
        /// Each property maps one column by its constant: Fk_Matricula to the enrolment, Fk_Turma
        /// to the class, Fk_AvaliacaoMatricula to the evaluation row.
        /// </summary>
        public int Fk_Matricula { get => GetColumnValue<int>(Columns.Fk_Matricula); set => SetColumnValue(Columns.Fk_Matricula, value); }
        public int Fk_Turma { get => GetColumnValue<int>(Columns.Fk_Turma); set => SetColumnValue(Columns.Fk_Turma, value); }
        public int Fk_AvaliacaoMatricula { get => GetColumnValue<int>(Columns.Fk_AvaliacaoMatricula); set => SetColumnValue(Columns.Fk_AvaliacaoMatricula, value); }
    }

    /// <summary>A stored end-of-year evaluation of an enrolment (its mention).</summary>
    public partial class AvaliacaoMatricula : ActiveRecord<AvaliacaoMatricula>
    {
        public AvaliacaoMatricula() { }
        public AvaliacaoMatricula(object keyId) { LoadByKey(keyId); }
        public AvaliacaoMatricula(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        /// <summary>
        /// Only a key and the text column Avaliacao are mapped for this table.
        /// </summary>
        private static TableSchema.Table BuildSchema()
        {
            var table = new TableSchema.Table("AvaliacaoMatricula", DB.Provider);
            table.AddColumn(Columns.Pk_AvaliacaoMatricula, DbType.Int32, true, true);
            table.AddColumn(Columns.Avaliacao, DbType.String);
            return table;
        }

        public struct Columns
        {
            public const string Pk_AvaliacaoMatricula = "Pk_AvaliacaoMatricula", Avaliacao = "Avaliacao";
        }

        public string Avaliacao { get => GetColumnValue<string>(Columns.Avaliacao); set => SetColumnValue(Columns.Avaliacao, value); }
    }
}

namespace InovarDal.DALIDENT
{
    /// <summary>A school year (1.º ano, ...) and the level of education it belongs to.</summary>
    public partial class NomeAnoEscolar : ActiveRecord<NomeAnoEscolar>
    {
        /// <summary>
        /// Loads the school year by any column and value, e.g. its key column and id.
        /// </summary>
        public NomeAnoEscolar(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }
    }

    /// <summary>A teacher of the school.</summary>
    public partial class Professor : ActiveRecord<Professor>
    {
        public Professor() { }
        public Professor(object keyId) { LoadByKey(keyId); }
        public Professor(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        /// <summary>
        /// Maps just the key and Nome of the Professor table.
        /// </summary>
        private static TableSchema.Table BuildSchema()
        {
            var table = new TableSchema.Table("Professor", DB.Provider);
            table.AddColumn(Columns.Pk_Professor, DbType.Int32, true, true);
            table.AddColumn(Columns.Nome, DbType.String);
            return table;
        }

        public struct Columns
        {
            public const string Pk_Professor = "Pk_Professor", Nome = "Nome";
        }

        public int Pk_Professor { get => GetColumnValue<int>(Columns.Pk_Professor); set => SetColumnValue(Columns.Pk_Professor, value); }
        public string Nome { get => GetColumnValue<string>(Columns.Nome); set => SetColumnValue(Columns.Nome, value); }
    }
}
