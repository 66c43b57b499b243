using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Shared;
using SubSonic;

// What the single sign-on files (Edu-Connect links of InovarSSO, the SIGE sign-in) call.
namespace InovarServices.EnsinoBasico
{
    /// <summary>The system log (table Log of the Ident database): what a user did, from where.</summary>
    public partial class LogService
    {
        private readonly string utilizador, ip;

        public LogService(string utilizador, string ip)
        {
            this.utilizador = utilizador;
            this.ip = ip;
        }

        /// <summary>Writes one line: the action and its detail (text or number).</summary>
        public void SetLog(string accao, object descricao)
        {
            Sql.Execute(BdItem.Ident, "INSERT INTO Log (Utilizador, IP, Accao, Descricao, Data) VALUES (@p0, @p1, @p2, @p3, @p4)",
                utilizador ?? "", ip ?? "", accao ?? "", Convert.ToString(descricao) ?? "", DateTime.Now);
        }
    }

    public partial class AnoLectivoService
    {
        /// <summary>The active school year (its first calendar year, as enrolments store it); 0 when none is active.</summary>
        /// <param name="idEscola">The school; the Ident years are the whole school group's.</param>
        public int GetAnoLectivoActivo(int idEscola)
        {
            var ano = Sql.Scalar(BdItem.Ident, "SELECT Ano FROM AnoLectivo WHERE Activo ORDER BY Ano DESC LIMIT 1");
            return ano == null ? 0 : Convert.ToInt32(ano);
        }
    }

    public partial class MatriculaService
    {
        /// <summary>The student's latest enrolment of the school year in the regular database; 0 when none.</summary>
        public int GetPKMatricula(int idAluno, int anoLectivo)
        {
            var pk = Sql.Scalar(BdItem.basico, "SELECT Pk_Matricula FROM Matricula WHERE Fk_Aluno = @p0 AND AnoLectivo = @p1 ORDER BY DataMatricula DESC, Pk_Matricula DESC LIMIT 1", idAluno, anoLectivo);
            return pk == null ? 0 : Convert.ToInt32(pk);
        }
    }

    public partial class UtilService
    {
        /// <summary>The school of the group: its key, name and MISI code.</summary>
        public partial class EscolaAgrupamento
        {
            public int IdEscola { get; set; }
            public string Nome { get; set; }
            public string CodigoEscolaMISI { get; set; }
        }

        /// <summary>The whole number the text holds; the default when it holds none.</summary>
        public static int CInteger(string valor, int omissao) => int.TryParse((valor ?? "").Trim(), out var n) ? n : omissao;

        /// <summary>The group's schools (Escola of the Ident database) of the given keys, by key.</summary>
        public static Dictionary<int, EscolaAgrupamento> HashEscolaAgrupamento(List<int> idsEscolas)
        {
            return Sql.Q(BdItem.Ident, "SELECT Pk_Escola, NomeImpressao, CodigoEscolaMISI FROM Escola WHERE Pk_Escola = ANY(@p0)", (idsEscolas ?? new List<int>()).ToArray())
                .Rows.Cast<DataRow>().ToDictionary(r => Convert.ToInt32(r["Pk_Escola"]), r => new EscolaAgrupamento
                {
                    IdEscola = Convert.ToInt32(r["Pk_Escola"]),
                    Nome = r["NomeImpressao"] as string ?? "",
                    CodigoEscolaMISI = r["CodigoEscolaMISI"] as string ?? "",
                });
        }
    }
}

namespace InovarServices.Consulta
{
    public partial class MatriculaService
    {
        /// <summary>The schools (Turma.Fk_Escola) of the students' enrolments of the school year, regular and vocational.</summary>
        public List<int> DaIDsEscolasDosAlunosNoAnoLetivo(List<int> idsAlunos, int anoLetivo)
        {
            var bds = SubSistema.TemProfissional(false) ? new[] { BdItem.basico, BdItem.profissional } : new[] { BdItem.basico };
            return bds.SelectMany(bd => Sql.Q(bd, "SELECT DISTINCT t.Fk_Escola FROM Matricula m JOIN Turma t ON t.Pk_Turma = m.Fk_Turma WHERE m.Fk_Aluno = ANY(@p0) AND m.AnoLectivo = @p1",
                    idsAlunos.ToArray(), anoLetivo).Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])))
                .Distinct().ToList();
        }
    }
}

namespace InovarProfissionalDAL.DAL
{
    public partial class MatriculaService
    {
        /// <summary>The student's enrolment of the school year in the vocational database (the latest, or the first when not ultima); 0 when none.</summary>
        public int DaIDMatriculaAlunoAnoLectivo(int idAluno, int anoLectivo, bool ultima)
        {
            var pk = Sql.Scalar(BdItem.profissional, "SELECT Pk_Matricula FROM Matricula WHERE Fk_Aluno = @p0 AND AnoLectivo = @p1 ORDER BY DataMatricula " + (ultima ? "DESC" : "ASC") + ", Pk_Matricula LIMIT 1", idAluno, anoLectivo);
            return pk == null ? 0 : Convert.ToInt32(pk);
        }
    }
}

namespace InovarServices.GLOBAL_
{
    public partial class ComportamentoAlunoService
    {
        /// <summary>The guardian the enrolment names (regular: basic database's guardians; vocational: the Ident database's); empty when none.</summary>
        public DALDTOs.DTOEncEducacao DaDadosEncarregadoEducacaoDaMatricula(AppItem app, int idMatricula)
        {
            if (app == AppItem.Profissional)
            {
                var idEE = Sql.Scalar(BdItem.profissional, "SELECT EncarregadoEducacao FROM Matricula WHERE Pk_Matricula = @p0", idMatricula);
                var dados = new InovarProfissionalDAL.DAL.MatriculaService().DaDadosEncarregadoEducacao(idEE == null ? 0 : Convert.ToInt32(idEE));
                return new DALDTOs.DTOEncEducacao { Nome = dados.Count > 1 ? dados[1] : "" };
            }
            var fk = Sql.Scalar(BdItem.basico, "SELECT Fk_EncarregadoEducacao FROM Matricula WHERE Pk_Matricula = @p0", idMatricula);
            return new EnsinoBasico.MatriculaService().DaDadosEncarregadoEducacao(fk == null ? 0 : Convert.ToInt32(fk));
        }
    }

    public partial class EscolaService
    {
        /// <summary>The school's NIF: the vocational database's school for Profissional, else the Ident database's; null when not stored.</summary>
        public static string GetNIFEscola(int idEscola, AppItem app)
        {
            return Sql.Scalar(app == AppItem.Profissional ? BdItem.profissional : BdItem.Ident, "SELECT Nif FROM Escola WHERE Pk_Escola = @p0", idEscola) as string;
        }
    }
}

namespace InovarServices
{
    public static partial class UtilzadoresService
    {
        public partial class UtilizadorData
        {
            /// <summary>The account's sign-in (its e-mail).</summary>
            public string UserLogin { get; set; }
        }

        /// <summary>The account of that key and its students; null when there is none.</summary>
        public static UtilizadorData GetUserDataById(int idUser)
        {
            var login = Sql.Scalar(BdItem.utilizadores, "SELECT Email FROM Utilizadores WHERE Pk_Utilizador = @p0", idUser) as string;
            if (login == null) return null;
            var data = new UtilizadorData { UserId = idUser, UserLogin = login };
            foreach (DataRow row in Permissoes(idUser, null).Rows) data.PermissoesAlunos.Add(ToUserData(row));
            return data;
        }
    }
}

namespace InovarDal.DALENSINOBASICO
{
    public partial class Configuracao
    {
        /// <summary>The SIGE sign-in address (preferred when filled).</summary>
        public string URLSige { get => GetColumnValue<string>("URLSige"); set => SetColumnValue("URLSige", value); }
        /// <summary>The SIGE endpoint the school was given (used when URLSige is blank).</summary>
        public string EndPointInovarSIGE { get => GetColumnValue<string>("EndPointInovarSIGE"); set => SetColumnValue("EndPointInovarSIGE", value); }
    }
}

namespace InovarDal.DALIDENT
{
    /// <summary>A student's sign-in name: the Login of the student's credentials (table CredencialAluno of the Ident database).</summary>
    public partial class LoginDoAluno : ActiveRecord<LoginDoAluno>
    {
        public LoginDoAluno() { }
        public LoginDoAluno(object keyId) { LoadByKey(keyId); }
        public LoginDoAluno(string columnName, object columnValue) { LoadByParam(columnName, columnValue); }

        public static readonly TableSchema.Table Schema = BuildSchema();
        public override TableSchema.Table GetSchema() => Schema;

        private static TableSchema.Table BuildSchema()
        {
            var table = new TableSchema.Table("CredencialAluno", DB.Provider);
            table.AddColumn(Columns.Fk_Aluno, DbType.Int32, true);
            table.AddColumn(Columns.Login, DbType.String);
            return table;
        }

        public struct Columns
        {
            public const string Fk_Aluno = "Fk_IdentAluno", Login = "Login";
        }

        public int Fk_Aluno { get => GetColumnValue<int>(Columns.Fk_Aluno); set => SetColumnValue(Columns.Fk_Aluno, value); }
        public string Login { get => GetColumnValue<string>(Columns.Login); set => SetColumnValue(Columns.Login, value); }
    }
}
