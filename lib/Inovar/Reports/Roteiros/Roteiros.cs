/*
 * Maps module roadmaps and their lines to SubSonic active records, holds a roadmap line together
 * with its descriptors and instruments, looks up a module's display name and declares the header
 * and row shapes of the P122_Sybenia_Landscape report. Each record class builds its table schema
 * once, in a static field, and its properties read and write values through the column names in
 * its nested Columns struct. A roadmap line row points back to its roadmap through
 * Fk_RoteiroSybenia, the same name as the roadmap table's key column. LinhaRoteiro pairs both
 * records with lists for what the Descritores and Instrumentos JSON hold, and the descriptor
 * fields and instrument names have counterparts among the Dados columns.
 */
using Sql = InovarMais.Core.SQL;
using System.Collections.Generic;
using System.Data;
using InovarMais.Core.Shared;
using InovarMais.Reporting;
using SubSonic;

namespace InovarDal.DALIDENT
{
    /// <summary>A vocational module's roadmap (roteiro): the class, subject and module it plans.</summary>
    public partial class M_RoteiroMoitum : ActiveRecord<M_RoteiroMoitum>
    {
        public M_RoteiroMoitum() { }
        /// <summary>
        /// Loads the row whose key equals keyId; the string overload loads by any one column and
        /// value instead.
        /// </summary>
        public M_RoteiroMoitum(object keyId) { LoadByKey(keyId); }
        public M_RoteiroMoitum(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        /// <summary>
        /// Built once per type when the class is first used; GetSchema hands every instance this
        /// same table description.
        /// </summary>
        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            // The table is named M_RoteiroSybenia even though the class is M_RoteiroMoitum, so
            // every load and save through this class goes to that table.
            var table = new TableSchema.Table("M_RoteiroSybenia", DB.Provider);
            table.AddColumn(Columns.Pk_RoteiroSybenia, DbType.Int32, true, true);
            // The three foreign-key columns are plain Int32 columns; nothing here declares links
            // to Turma, Disciplina or Modulo, or checks that they agree with each other.
            table.AddColumn(Columns.Fk_Turma, DbType.Int32);
            table.AddColumn(Columns.Fk_Disciplina, DbType.Int32);
            table.AddColumn(Columns.Fk_Modulo, DbType.Int32);
            return table;
        }

        public struct Columns
        {
            /// <summary>
            /// These constants feed both BuildSchema and the properties, so renaming one changes
            /// the database column that both use.
            /// </summary>
            public const string Pk_RoteiroSybenia = "Pk_RoteiroSybenia", Fk_Turma = "Fk_Turma", Fk_Disciplina = "Fk_Disciplina", Fk_Modulo = "Fk_Modulo";
        }

        public int Pk_RoteiroSybenia { get => GetColumnValue<int>(Columns.Pk_RoteiroSybenia); set => SetColumnValue(Columns.Pk_RoteiroSybenia, value); }
        /// <summary>The vocational class (Turma of the vocational database).</summary>
        public int Fk_Turma { get => GetColumnValue<int>(Columns.Fk_Turma); set => SetColumnValue(Columns.Fk_Turma, value); }
        /// <summary>The vocational subject (Disciplina of the vocational database).</summary>
        public int Fk_Disciplina { get => GetColumnValue<int>(Columns.Fk_Disciplina); set => SetColumnValue(Columns.Fk_Disciplina, value); }
        /// <summary>The module (Modulo of the vocational database).</summary>
        public int Fk_Modulo { get => GetColumnValue<int>(Columns.Fk_Modulo); set => SetColumnValue(Columns.Fk_Modulo, value); }
    }

    public partial class M_RoteiroMoitumCollection : ActiveList<M_RoteiroMoitum, M_RoteiroMoitumCollection> { }

    /// <summary>A line of a roadmap: a competence (Objetivo) with its descriptors and instruments stored as JSON.</summary>
    public partial class M_RoteiroSybeniaDetalhe : ActiveRecord<M_RoteiroSybeniaDetalhe>
    {
        public M_RoteiroSybeniaDetalhe() { }
        public M_RoteiroSybeniaDetalhe(object keyId) { LoadByKey(keyId); }
        public M_RoteiroSybeniaDetalhe(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            // One row per roadmap line; a roadmap owns as many of these rows as carry its key in
            // Fk_RoteiroSybenia.
            var table = new TableSchema.Table("M_RoteiroSybeniaDetalhe", DB.Provider);
            table.AddColumn(Columns.Pk_RoteiroSybeniaDetalhe, DbType.Int32, true, true);
            // Shares its name with the roadmap table's key column, which is the only tie between
            // the two records here; it is not declared as a foreign key.
            table.AddColumn(Columns.Fk_RoteiroSybenia, DbType.Int32);
            // A plain integer; nothing in this class keeps Ordem unique or gapless within a
            // roadmap.
            table.AddColumn(Columns.Ordem, DbType.Int32);
            table.AddColumn(Columns.Objetivo, DbType.String);
            // Descritores and Instrumentos are stored as raw text; this class neither parses nor
            // validates their JSON.
            table.AddColumn(Columns.Descritores, DbType.String);
            table.AddColumn(Columns.Instrumentos, DbType.String);
            return table;
        }

        public struct Columns
        {
            public const string Pk_RoteiroSybeniaDetalhe = "Pk_RoteiroSybeniaDetalhe", Fk_RoteiroSybenia = "Fk_RoteiroSybenia", Ordem = "Ordem",
                Objetivo = "Objetivo", Descritores = "Descritores", Instrumentos = "Instrumentos";
        }

        public int Pk_RoteiroSybeniaDetalhe { get => GetColumnValue<int>(Columns.Pk_RoteiroSybeniaDetalhe); set => SetColumnValue(Columns.Pk_RoteiroSybeniaDetalhe, value); }
        public int Fk_RoteiroSybenia { get => GetColumnValue<int>(Columns.Fk_RoteiroSybenia); set => SetColumnValue(Columns.Fk_RoteiroSybenia, value); }
        public int Ordem { get => GetColumnValue<int>(Columns.Ordem); set => SetColumnValue(Columns.Ordem, value); }
        /// <summary>The competence the line aims at.</summary>
        public string Objetivo { get => GetColumnValue<string>(Columns.Objetivo); set => SetColumnValue(Columns.Objetivo, value); }
        /// <summary>JSON list of descriptors (descricao, nivel, referencia).</summary>
        public string Descritores { get => GetColumnValue<string>(Columns.Descritores); set => SetColumnValue(Columns.Descritores, value); }
        /// <summary>JSON list of the assessment instruments' names.</summary>
        public string Instrumentos { get => GetColumnValue<string>(Columns.Instrumentos); set => SetColumnValue(Columns.Instrumentos, value); }
    }

    public partial class M_RoteiroSybeniaDetalheCollection : ActiveList<M_RoteiroSybeniaDetalhe, M_RoteiroSybeniaDetalheCollection> { }
}

namespace InovarServices.RoteiroService
{
    using InovarDal.DALIDENT;

    /// <summary>A roadmap line with its descriptors and instruments read from their JSON.</summary>
    public partial class LinhaRoteiro
    {
        /// <summary>
        /// Both records start null and must be set by the caller; nothing checks that
        /// objRoteiroDetalhe belongs to objRoteiro.
        /// </summary>
        public M_RoteiroMoitum objRoteiro;
        public M_RoteiroSybeniaDetalhe objRoteiroDetalhe;
        /// <summary>
        /// These lists start empty rather than null, so a line with no descriptors or instruments
        /// enumerates as empty.
        /// </summary>
        public List<Descritor> descritores = new List<Descritor>();
        public List<string> instrumentos = new List<string>();

        /// <summary>A performance descriptor: its text, level and reference value.</summary>
        public partial class Descritor
        {
            /// <summary>
            /// The lowercase names match the keys that the Descritores JSON holds; nivel and
            /// referencia are strings, so numeric values are kept as text.
            /// </summary>
            public string descricao { get; set; }
            public string nivel { get; set; }
            public string referencia { get; set; }
        }
    }
}

namespace InovarProfissionalDAL.DAL
{
    /// <summary>A vocational subject.</summary>
    public partial class Disciplina : ActiveRecord<Disciplina>
    {
        public Disciplina() { }
        public Disciplina(object keyId) { LoadByKey(keyId); }
        public Disciplina(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            // Only the key and NomeExtenso are mapped, so the Designacao and Ordem columns that
            // the overdue-modules query reads cannot be reached through this record.
            var table = new TableSchema.Table("Disciplina", DB.Provider);
            table.AddColumn(Columns.Pk_Disciplina, DbType.Int32, true, true);
            table.AddColumn(Columns.NomeExtenso, DbType.String);
            return table;
        }

        public struct Columns
        {
            public const string Pk_Disciplina = "Pk_Disciplina", NomeExtenso = "NomeExtenso";
        }

        /// <summary>The subject's full name.</summary>
        public string NomeExtenso { get => GetColumnValue<string>(Columns.NomeExtenso); set => SetColumnValue(Columns.NomeExtenso, value); }
    }
}

namespace InovarServices.Profissional
{
    public static partial class ProfissionalModulosService
    {
        /// <summary>The module's number and name, e.g. "3 - Redes locais"; empty when unknown.</summary>
        public static string DaNomeDoModulo(int idModulo)
        {
            var rows = Sql.Q(BdItem.profissional, "SELECT Numero, Designacao FROM Modulo WHERE Pk_Modulo = @p0", idModulo);
            // With no matching row the result is ""; otherwise the first row's values are joined
            // by " - ", and a null Designacao interpolates as empty, giving for example "3 - ".
            return rows.Rows.Count == 0 ? "" : $"{rows.Rows[0]["Numero"]} - {rows.Rows[0]["Designacao"]}";
        }
    }
}

namespace Relatorios.Profissional
{
    /// <summary>A module roadmap, landscape: one row a performance descriptor of a competence.</summary>
    public partial class P122_Sybenia_Landscape : RelatorioBase
    {
        public partial class Construtor
        {
            /// <summary>
            /// Header texts of the report, all plain strings that are filled by whoever builds it.
            /// </summary>
            public string AreaDisciplinar { get; set; }
            public string CicloFormativo { get; set; }
            public string Curso { get; set; }
            public string Modulo { get; set; }
            public string NomeMod { get; set; }
            public string Turma { get; set; }
        }

        public partial class Dados
        {
            /// <summary>
            /// One report row: the competence, one of its descriptors with that descriptor's level
            /// and reference value, and an assessment instrument.
            /// </summary>
            public string Competencia { get; set; }
            public string DescritorDesempenho { get; set; }
            public string NivelDesempenho { get; set; }
            public string ValorReferencia { get; set; }
            public string Instrumento { get; set; }
        }

        /// <summary>
        /// Passes the fixed layout name to the base class; unlike P18, it takes no Configuracao.
        /// </summary>
        public P122_Sybenia_Landscape(Construtor construtor) : base("P122_Sybenia_Landscape", construtor) { }
    }
}
