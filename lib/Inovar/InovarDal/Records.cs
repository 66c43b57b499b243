/*
 * Holds column sets shared by several databases: EscolaRecord for the school table and
 * MatriculaRecord for enrolments. Each database has a subclass that derives from one of them,
 * calls the protected BuildSchema with its own provider name and stores the result. The typed
 * properties here then read and write through that schema's columns. The constraint ties T to the
 * subclass itself, so ActiveRecord<T> is given the concrete type.
 */
using System;
using System.Data;
using SubSonic;

namespace InovarDal
{
    /// <summary>Columns of the school table, the same in the Ident, vocational and recurrent databases.</summary>
    public abstract partial class EscolaRecord<T> : ActiveRecord<T> where T : EscolaRecord<T>, new()
    {
        /// <summary>
        /// Builds a new table on each call, and each subclass calls it once for its static Schema.
        /// The key goes first, then eight text columns, then the postal-code column as Int32.
        /// </summary>
        protected static TableSchema.Table BuildSchema(string provider)
        {
            var table = new TableSchema.Table("Escola", provider);
            table.AddColumn(Columns.Pk_Escola, DbType.Int32, true, true);
            // Phone, fax, Nif and school code are text columns, so they keep their stored
            // characters rather than being held as numbers.
            foreach (var c in new[] { Columns.NomeImpressao, Columns.Morada, Columns.Telefone, Columns.Telemovel, Columns.Email, Columns.Fax, Columns.Nif, Columns.CodigoEscola })
                table.AddColumn(c, DbType.String);
            // Stored as Int32 and read through the int property Fk_CodigoPostal.
            table.AddColumn(Columns.Fk_CodigoPostal, DbType.Int32);
            return table;
        }

        /// <summary>
        /// Nested in the generic class, so subclasses reach it as Columns without qualification.
        /// Both BuildSchema and the properties take their names from it.
        /// </summary>
        public struct Columns
        {
            public const string Pk_Escola = "Pk_Escola", NomeImpressao = "NomeImpressao", Morada = "Morada", Telefone = "Telefone", Telemovel = "Telemovel",
                Email = "Email", Fax = "Fax", Nif = "Nif", CodigoEscola = "CodigoEscola", Fk_CodigoPostal = "Fk_CodigoPostal";
        }

        /// <summary>
        /// Each property reads through GetColumnValue with the type matching the DbType given in
        /// BuildSchema; changing one means changing the other.
        /// </summary>
        public int Pk_Escola { get => GetColumnValue<int>(Columns.Pk_Escola); set => SetColumnValue(Columns.Pk_Escola, value); }
        public string NomeImpressao { get => GetColumnValue<string>(Columns.NomeImpressao); set => SetColumnValue(Columns.NomeImpressao, value); }
        public string Morada { get => GetColumnValue<string>(Columns.Morada); set => SetColumnValue(Columns.Morada, value); }
        public string Telefone { get => GetColumnValue<string>(Columns.Telefone); set => SetColumnValue(Columns.Telefone, value); }
        public string Telemovel { get => GetColumnValue<string>(Columns.Telemovel); set => SetColumnValue(Columns.Telemovel, value); }
        public string Email { get => GetColumnValue<string>(Columns.Email); set => SetColumnValue(Columns.Email, value); }
        public string Fax { get => GetColumnValue<string>(Columns.Fax); set => SetColumnValue(Columns.Fax, value); }
        public string Nif { get => GetColumnValue<string>(Columns.Nif); set => SetColumnValue(Columns.Nif, value); }
        public string CodigoEscola { get => GetColumnValue<string>(Columns.CodigoEscola); set => SetColumnValue(Columns.CodigoEscola, value); }
        public int Fk_CodigoPostal { get => GetColumnValue<int>(Columns.Fk_CodigoPostal); set => SetColumnValue(Columns.Fk_CodigoPostal, value); }
    }

    /// <summary>Columns of an enrolment, the same in the basic, vocational and recurrent databases.</summary>
    public abstract partial class MatriculaRecord<T> : ActiveRecord<T> where T : MatriculaRecord<T>, new()
    {
        /// <summary>
        /// Same pattern as the school table: the key, then four Int32 columns, the enrolment date,
        /// the Transita flag and Escalao as text.
        /// </summary>
        protected static TableSchema.Table BuildSchema(string provider)
        {
            var table = new TableSchema.Table("Matricula", provider);
            table.AddColumn(Columns.Pk_Matricula, DbType.Int32, true, true);
            foreach (var c in new[] { Columns.Fk_Aluno, Columns.Fk_Turma, Columns.AnoLectivo, Columns.Fk_Situacao })
                table.AddColumn(c, DbType.Int32);
            table.AddColumn(Columns.DataMatricula, DbType.DateTime);
            table.AddColumn(Columns.Transita, DbType.Boolean);
            // Escalao is a String column and is read and written through the string property.
            table.AddColumn(Columns.Escalao, DbType.String);
            return table;
        }

        public struct Columns
        {
            /// <summary>
            /// One set of names serves the schema and the properties in every database that uses
            /// this record.
            /// </summary>
            public const string Pk_Matricula = "Pk_Matricula", Fk_Aluno = "Fk_Aluno", Fk_Turma = "Fk_Turma", AnoLectivo = "AnoLectivo",
                Fk_Situacao = "Fk_Situacao", DataMatricula = "DataMatricula", Transita = "Transita", Escalao = "Escalao";
        }

        public int Pk_Matricula { get => GetColumnValue<int>(Columns.Pk_Matricula); set => SetColumnValue(Columns.Pk_Matricula, value); }
        public int Fk_Aluno { get => GetColumnValue<int>(Columns.Fk_Aluno); set => SetColumnValue(Columns.Fk_Aluno, value); }
        public int Fk_Turma { get => GetColumnValue<int>(Columns.Fk_Turma); set => SetColumnValue(Columns.Fk_Turma, value); }
        public int AnoLectivo { get => GetColumnValue<int>(Columns.AnoLectivo); set => SetColumnValue(Columns.AnoLectivo, value); }
        public int Fk_Situacao { get => GetColumnValue<int>(Columns.Fk_Situacao); set => SetColumnValue(Columns.Fk_Situacao, value); }
        /// <summary>
        /// A DateTime property over the DateTime column; keep the two types alike.
        /// </summary>
        public DateTime DataMatricula { get => GetColumnValue<DateTime>(Columns.DataMatricula); set => SetColumnValue(Columns.DataMatricula, value); }
        /// <summary>
        /// A bool property over the Boolean column added in BuildSchema.
        /// </summary>
        public bool Transita { get => GetColumnValue<bool>(Columns.Transita); set => SetColumnValue(Columns.Transita, value); }
        public string Escalao { get => GetColumnValue<string>(Columns.Escalao); set => SetColumnValue(Columns.Escalao, value); }
    }
}
