using System;
using System.Data;
using SubSonic;

// Data-access parts the enrolment-renewal forms read (Ident and basic databases).
namespace InovarDal.DALIDENT
{
    /// <summary>Identification, contacts and documents of the student.</summary>
    public partial class IdentAluno
    {
        public int Id_Codigo_Postal => GetColumnValue<int>("Id_Codigo_Postal");
        public string Residencia => GetColumnValue<string>("Residencia");
        public string TELEFONE1 => GetColumnValue<string>("TELEFONE1");
        public string Telemovel => GetColumnValue<string>("Telemovel");
        public string Email => GetColumnValue<string>("Email");
        public string OutroDocIdent => GetColumnValue<string>("OutroDocIdent");
        public string Pai => GetColumnValue<string>("Pai");
        public string Mae => GetColumnValue<string>("Mae");
        public long NFiscal => GetColumnValue<long>("NFiscal");
        public string SubsidioNumero => GetColumnValue<string>("SubsidioNumero");
        public bool ValidadeDocIdentHasValue => GetColumnValue<DateTime?>("ValidadeDocIdent").HasValue;
        public DateTime ValidadeDocIdent => GetColumnValue<DateTime>("ValidadeDocIdent");
    }

    /// <summary>A pre-enrolment: the extra-data questionnaire answers of a student for a school year (JSON in Respostas).</summary>
    public partial class PreMatricula : ActiveRecord<PreMatricula>
    {
        public PreMatricula() { }
        public PreMatricula(object keyId) { LoadByKey(keyId); }
        public PreMatricula(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            var table = new TableSchema.Table("PreMatricula", DB.Provider);
            table.AddColumn(Columns.Pk_PreMatricula, DbType.Int32, true, true);
            table.AddColumn(Columns.Fk_Aluno, DbType.Int32);
            table.AddColumn(Columns.AnoLetivo, DbType.Int32);
            table.AddColumn(Columns.Respostas, DbType.String);
            return table;
        }

        public struct Columns
        {
            public const string Pk_PreMatricula = "Pk_PreMatricula", Fk_Aluno = "Fk_Aluno", AnoLetivo = "AnoLetivo", Respostas = "Respostas";
        }

        public int Pk_PreMatricula { get => GetColumnValue<int>(Columns.Pk_PreMatricula); set => SetColumnValue(Columns.Pk_PreMatricula, value); }
        public int Fk_Aluno { get => GetColumnValue<int>(Columns.Fk_Aluno); set => SetColumnValue(Columns.Fk_Aluno, value); }
        public int AnoLetivo { get => GetColumnValue<int>(Columns.AnoLetivo); set => SetColumnValue(Columns.AnoLetivo, value); }
        public string Respostas { get => GetColumnValue<string>(Columns.Respostas); set => SetColumnValue(Columns.Respostas, value); }
    }
}

namespace InovarDal.DALENSINOBASICO
{
    public partial class Matricula
    {
        /// <summary>The school year (NomeAnoEscolar) of the enrolment.</summary>
        public int Fk_Nivel => GetColumnValue<int>("Fk_Nivel");
        public bool AlunoComNEE => GetColumnValue<bool>("AlunoComNEE");
        /// <summary>The year's result in words ("Transita", "Aprovado", ...).</summary>
        public string TransitaExtenso => GetColumnValue<string>("TransitaExtenso");
    }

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

    public partial class Disciplina : ActiveRecord<Disciplina>
    {
        public Disciplina() { }
        public Disciplina(object keyId) { LoadByKey(keyId); }
        public Disciplina(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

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

    public partial class Curso : ActiveRecord<Curso>
    {
        public Curso() { }
        public Curso(object keyId) { LoadByKey(keyId); }
        public Curso(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            var table = new TableSchema.Table("Curso", DB.Provider);
            table.AddColumn(Columns.Pk_Curso, DbType.Int32, true, true);
            table.AddColumn(Columns.Nome, DbType.String);
            return table;
        }

        public struct Columns
        {
            public const string Pk_Curso = "Pk_Curso", Nome = "Nome";
        }

        public int Pk_Curso { get => GetColumnValue<int>(Columns.Pk_Curso); set => SetColumnValue(Columns.Pk_Curso, value); }
        public string Nome { get => GetColumnValue<string>(Columns.Nome); set => SetColumnValue(Columns.Nome, value); }
    }

    /// <summary>The regular school's settings (texts printed on the enrolment forms).</summary>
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
            table.AddColumn(Columns.TextoTopoBoletim, DbType.String);
            table.AddColumn(Columns.TituloRodape, DbType.String);
            table.AddColumn(Columns.TextoRodapeBoletimMatriculas, DbType.String);
            return table;
        }

        public struct Columns
        {
            public const string Pk_Configuracao = "Pk_Configuracao", Fk_Escola = "Fk_Escola", TextoTopoBoletim = "TextoTopoBoletim", TituloRodape = "TituloRodape",
                TextoRodapeBoletimMatriculas = "TextoRodapeBoletimMatriculas";
        }

        public int Fk_Escola { get => GetColumnValue<int>(Columns.Fk_Escola); set => SetColumnValue(Columns.Fk_Escola, value); }
        public string TextoTopoBoletim { get => GetColumnValue<string>(Columns.TextoTopoBoletim); set => SetColumnValue(Columns.TextoTopoBoletim, value); }
        public string TituloRodape { get => GetColumnValue<string>(Columns.TituloRodape); set => SetColumnValue(Columns.TituloRodape, value); }
        public string TextoRodapeBoletimMatriculas { get => GetColumnValue<string>(Columns.TextoRodapeBoletimMatriculas); set => SetColumnValue(Columns.TextoRodapeBoletimMatriculas, value); }
    }

    /// <summary>Columns shared by the renewal forms of the basic and 9th-year enrolments.</summary>
    public abstract partial class RenovacaoRecord<T> : ActiveRecord<T> where T : RenovacaoRecord<T>, new()
    {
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
        public string Le => GetColumnValue<string>("Le") ?? "";
        public string Disc1 => GetColumnValue<string>("Disc1") ?? "";
        public string Disc2 => GetColumnValue<string>("Disc2") ?? "";
        public string Disc3 => GetColumnValue<string>("Disc3") ?? "";
        public bool TemIrmaosNasEscolasPretendidas => GetColumnValue<bool>("TemIrmaosNasEscolasPretendidas");
    }
}
