using System;
using System.Data;
using SubSonic;

// Basic-education tables the term reports read.
namespace InovarDal.DALENSINOBASICO
{
    public partial class Matricula
    {
        /// <summary>The school year (NomeAnoEscolar) the student attends in the class.</summary>
        public int Fk_AnoNaTurma => GetColumnValue<int>("Fk_AnoNaTurma");
        /// <summary>The student's level (NomeAnoEscolar).</summary>
        public int Fk_Nivel => GetColumnValue<int>("Fk_Nivel");
        public int Fk_EncarregadoEducacao => GetColumnValue<int>("Fk_EncarregadoEducacao");
    }

    /// <summary>A class of the school.</summary>
    public partial class Turma : ActiveRecord<Turma>
    {
        public Turma() { }
        public Turma(object keyId) { LoadByKey(keyId); }
        public Turma(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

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

        public struct Columns
        {
            public const string Pk_Turma = "Pk_Turma", Designacao = "Designacao", Fk_Ano = "Fk_Ano", AnoLectivo = "AnoLectivo";
        }

        public int Pk_Turma { get => GetColumnValue<int>(Columns.Pk_Turma); set => SetColumnValue(Columns.Pk_Turma, value); }
        public string Designacao { get => GetColumnValue<string>(Columns.Designacao); set => SetColumnValue(Columns.Designacao, value); }
        public int Fk_Ano { get => GetColumnValue<int>(Columns.Fk_Ano); set => SetColumnValue(Columns.Fk_Ano, value); }
        public int AnoLectivo { get => GetColumnValue<int>(Columns.AnoLectivo); set => SetColumnValue(Columns.AnoLectivo, value); }
    }

    /// <summary>The school's settings for basic and secondary education.</summary>
    public partial class Configuracao : ActiveRecord<Configuracao>
    {
        public Configuracao() { }
        public Configuracao(object keyId) { LoadByKey(keyId); }
        public Configuracao(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            var table = new TableSchema.Table("Configuracao", DB.Provider);
            table.AddColumn(Columns.Pk_Configuracao, DbType.Int32, true, true);
            table.AddColumn(Columns.Fk_Escola, DbType.Int32);
            table.AddColumn(Columns.TotalAulasFaltasPorPeriodo, DbType.Boolean);
            table.AddColumn(Columns.UsaSumarios, DbType.Boolean);
            table.AddColumn(Columns.LegendaAlineas, DbType.String);
            return table;
        }

        public struct Columns
        {
            public const string Pk_Configuracao = "Pk_Configuracao", Fk_Escola = "Fk_Escola", TotalAulasFaltasPorPeriodo = "TotalAulasFaltasPorPeriodo",
                UsaSumarios = "UsaSumarios", LegendaAlineas = "LegendaAlineas";
        }

        public int Fk_Escola { get => GetColumnValue<int>(Columns.Fk_Escola); set => SetColumnValue(Columns.Fk_Escola, value); }
        /// <summary>Lessons and absences are counted within each period (else from the start of the year).</summary>
        public bool TotalAulasFaltasPorPeriodo { get => GetColumnValue<bool>(Columns.TotalAulasFaltasPorPeriodo); set => SetColumnValue(Columns.TotalAulasFaltasPorPeriodo, value); }
        /// <summary>Lessons given are counted from the class summaries.</summary>
        public bool UsaSumarios { get => GetColumnValue<bool>(Columns.UsaSumarios); set => SetColumnValue(Columns.UsaSumarios, value); }
        /// <summary>The legend of the progression clauses printed under the term reports.</summary>
        public string LegendaAlineas { get => GetColumnValue<string>(Columns.LegendaAlineas); set => SetColumnValue(Columns.LegendaAlineas, value); }
    }

    /// <summary>A progression result (e.g. "Transita").</summary>
    public partial class AvaliacaoMatricula : ActiveRecord<AvaliacaoMatricula>
    {
        public AvaliacaoMatricula() { }
        public AvaliacaoMatricula(object keyId) { LoadByKey(keyId); }

        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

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

    /// <summary>The progression result given to an enrolment in a class.</summary>
    public partial class AvaliacaoMatriculaTurma : ActiveRecord<AvaliacaoMatriculaTurma>
    {
        public AvaliacaoMatriculaTurma() { }
        public AvaliacaoMatriculaTurma(object keyId) { LoadByKey(keyId); }

        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            var table = new TableSchema.Table("AvaliacaoMatriculaTurma", DB.Provider);
            table.AddColumn(Columns.Pk_AvaliacaoMatriculaTurma, DbType.Int32, true, true);
            table.AddColumn(Columns.Fk_Matricula, DbType.Int32);
            table.AddColumn(Columns.Fk_Turma, DbType.Int32);
            table.AddColumn(Columns.Fk_AvaliacaoMatricula, DbType.Int32);
            return table;
        }

        public struct Columns
        {
            public const string Pk_AvaliacaoMatriculaTurma = "Pk_AvaliacaoMatriculaTurma", Fk_Matricula = "Fk_Matricula", Fk_Turma = "Fk_Turma", Fk_AvaliacaoMatricula = "Fk_AvaliacaoMatricula";
        }

        public int Fk_Matricula { get => GetColumnValue<int>(Columns.Fk_Matricula); set => SetColumnValue(Columns.Fk_Matricula, value); }
        public int Fk_Turma { get => GetColumnValue<int>(Columns.Fk_Turma); set => SetColumnValue(Columns.Fk_Turma, value); }
        public int Fk_AvaliacaoMatricula { get => GetColumnValue<int>(Columns.Fk_AvaliacaoMatricula); set => SetColumnValue(Columns.Fk_AvaliacaoMatricula, value); }
    }
}
