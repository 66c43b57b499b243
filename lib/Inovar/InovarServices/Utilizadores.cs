/*
 * Checks three kinds of sign-in by comparing the lowercase hex SHA-256 from Senhas.Hash with a
 * stored Password column, with names matched case-insensitively through lower(): guardian and
 * contact accounts and admin users in the utilizadores database, and student credentials in the
 * Ident database. A guardian sign-in then loads the account's per-student permissions through the
 * shared Permissoes query and the ToUserData mapping. The Ident database also takes the access
 * log, failed-entry records and portal sessions. InitSession opens a session row, and
 * ClearForSessionId stamps its end once. Portal settings come from a model serialized under a
 * fixed key.
 */
using Sql = InovarMais.Core.SQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using InovarMais.Core;
using InovarMais.Core.Shared;

namespace InovarServices
{
    /// <summary>How passwords are stored: the hex SHA-256 of the password.</summary>
    public static partial class Senhas
    {
        /// <summary>
        /// A null password is hashed as the empty string. The result is always 64 lowercase hex
        /// characters (32 bytes, two each). Stored hashes are compared with exact SQL equality, so
        /// they must use the same lowercase form.
        /// </summary>
        public static string Hash(string password)
        {
            // A new hasher is made and disposed on each call, so concurrent callers never share
            // one instance.
            using (var sha = SHA256.Create())
            {
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? "")).Select(b => b.ToString("x2")));
            }
        }
    }

    /// <summary>The guardians' (and other contacts') online accounts and their permissions on each student.</summary>
    public static partial class UtilzadoresService
    {
        public partial class UserData
        {
            public int idAluno { get; set; }
            public bool podeJustificarFaltas { get; set; }
            public bool IsAluno { get; set; }
            public bool IsEE { get; set; }
            public string Parentesco { get; set; }
        }

        public partial class UtilizadorData
        {
            public int UserId { get; set; }
            /// <summary>
            /// Starts as an empty list, so GetUserData can add to it directly, and an account with
            /// no permission rows yields an empty list rather than null.
            /// </summary>
            public List<UserData> PermissoesAlunos { get; set; } = new List<UserData>();
        }

        public partial class Resultado
        {
            /// <summary>
            /// Stays false unless the change went through; failures only set Message.
            /// </summary>
            public bool IsValid { get; set; }
            public string Message { get; set; }
        }

        /// <summary>The account and its students when user and password match; null otherwise.</summary>
        public static UtilizadorData GetUserData(string user, string pass)
        {
            // The e-mail is matched ignoring case and the password by its hash. When no row
            // matches, the scalar is null and the method returns null.
            var id = Sql.Scalar(BdItem.utilizadores, "SELECT Pk_Utilizador FROM Utilizadores WHERE lower(Email) = lower(@p0) AND Password = @p1", user ?? "", Senhas.Hash(pass));
            if (id == null) return null;
            var data = new UtilizadorData { UserId = Convert.ToInt32(id) };
            // Passing null for the student drops the student filter, so every student the account
            // holds a permission on is loaded.
            foreach (DataRow row in Permissoes(data.UserId, null).Rows) data.PermissoesAlunos.Add(ToUserData(row));
            return data;
        }

        /// <summary>
        /// Returns null when the account has no permission on that student; if there are several
        /// rows, the first one is used.
        /// </summary>
        public static UserData GetUserDataAluno(int idUser, int idAluno)
        {
            var rows = Permissoes(idUser, idAluno);
            return rows.Rows.Count == 0 ? null : ToUserData(rows.Rows[0]);
        }

        public static Resultado TryChangePassword(string email, string oldPass, string newPass)
        {
            // A blank new password is rejected before the database is touched.
            if (string.IsNullOrWhiteSpace(newPass)) return new Resultado { Message = "A nova senha não pode ser vazia." };
            // This single UPDATE both checks the old password and stores the new one. Zero changed
            // rows covers both an unknown e-mail and a wrong password, and the same message is
            // returned either way.
            var changed = Sql.Execute(BdItem.utilizadores, "UPDATE Utilizadores SET Password = @p2 WHERE lower(Email) = lower(@p0) AND Password = @p1",
                email ?? "", Senhas.Hash(oldPass), Senhas.Hash(newPass));
            return changed > 0 ? new Resultado { IsValid = true } : new Resultado { Message = "Utilizador não autorizado." };
        }

        private static DataTable Permissoes(int idUser, int? idAluno)
        {
            return Sql.Q(BdItem.utilizadores,
                "SELECT Fk_IdentAluno, PodeJustificarFaltas, IsEE, Parentesco FROM PermissoesAlunos WHERE Fk_Utilizador = @p0 AND (@p1::int IS NULL OR Fk_IdentAluno = @p1)",
                idUser, (object)idAluno ?? DBNull.Value);
        }

        /// <summary>
        /// Field&lt;bool&gt; requires PodeJustificarFaltas and IsEE to be non-null. A null
        /// Parentesco becomes the empty string.
        /// </summary>
        private static UserData ToUserData(DataRow row) => new UserData
        {
            idAluno = Convert.ToInt32(row["Fk_IdentAluno"]),
            podeJustificarFaltas = row.Field<bool>("PodeJustificarFaltas"),
            IsEE = row.Field<bool>("IsEE"),
            Parentesco = row["Parentesco"] as string ?? "",
        };
    }
}

namespace InovarServices.Consulta
{
    /// <summary>The students' own sign-in, by login and password kept in the Ident database.</summary>
    public partial class LoginManager
    {
        /// <summary>
        /// Set only by a successful TryLogin; a failed attempt leaves the previous value untouched.
        /// </summary>
        public InovarDal.DALIDENT.IdentAluno Ident { get; private set; }

        public bool TryLogin(string login, string password)
        {
            // Yields the student's identity key when login (ignoring case) and password hash
            // match.
            var id = Sql.Scalar(BdItem.Ident, "SELECT Fk_IdentAluno FROM CredencialAluno WHERE lower(Login) = lower(@p0) AND Password = @p1", login ?? "", Senhas.Hash(password));
            if (id == null) return false;
            Ident = new InovarDal.DALIDENT.IdentAluno(Convert.ToInt32(id));
            return true;
        }

        public bool TryChangePasswordAluno(int alunoId, string login, string password, string ip)
        {
            // Looks the row up by student key and login, and records the local time and the
            // caller's address with the new hash. True only when some row changed.
            return Sql.Execute(BdItem.Ident, "UPDATE CredencialAluno SET Password = @p2, AlteradoEm = @p3, AlteradoIP = @p4 WHERE Fk_IdentAluno = @p0 AND lower(Login) = lower(@p1)",
                alunoId, login ?? "", Senhas.Hash(password), DateTime.Now, ip ?? "") > 0;
        }
    }
}

namespace InovarMais.Core.Extensions.Checks
{
    /// <summary>The portal's admin accounts (their roles come from the role provider).</summary>
    public static partial class InovarMembership
    {
        public static bool ValidateUser(string user, string pass)
        {
            // True when any admin row matches the name (ignoring case) and the password hash.
            return Sql.Scalar(BdItem.utilizadores, "SELECT 1 FROM MembershipUsers WHERE lower(UserName) = lower(@p0) AND Password = @p1", user ?? "", InovarServices.Senhas.Hash(pass)) != null;
        }
    }
}

namespace MembershipRolesProfiles
{
    /// <summary>Role provider that Web.config registers: the roles of an admin account, from the utilizadores database.</summary>
    public partial class InovarRoleProvider : System.Web.Security.RoleProvider
    {
        public override string ApplicationName { get; set; } = "/";

        /// <summary>
        /// An unknown user yields an empty array.
        /// </summary>
        public override string[] GetRolesForUser(string username)
        {
            return Sql.Q(BdItem.utilizadores, "SELECT RoleName FROM UsersInRoles WHERE lower(UserName) = lower(@p0)", username ?? "")
                .Rows.Cast<DataRow>().Select(r => (string)r["RoleName"]).ToArray();
        }

        /// <summary>
        /// Role names are compared ignoring case here, and the user name is compared ignoring case
        /// in the query.
        /// </summary>
        public override bool IsUserInRole(string username, string roleName) => GetRolesForUser(username).Contains(roleName, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Only the per-user lookups above are supported; every member that creates, removes or
        /// lists roles throws.
        /// </summary>
        public override void AddUsersToRoles(string[] usernames, string[] roleNames) => throw new NotSupportedException();
        public override void CreateRole(string roleName) => throw new NotSupportedException();
        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole) => throw new NotSupportedException();
        public override string[] FindUsersInRole(string roleName, string usernameToMatch) => throw new NotSupportedException();
        public override string[] GetAllRoles() => throw new NotSupportedException();
        public override string[] GetUsersInRole(string roleName) => throw new NotSupportedException();
        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames) => throw new NotSupportedException();
        public override bool RoleExists(string roleName) => throw new NotSupportedException();
    }
}

namespace InovarDal.DataAcessFactorys
{
    /// <summary>The access log: each sign-in and sign-out, per student.</summary>
    public partial class ConsultaLogger
    {
        public void RegistaLogin(string idAluno, string userName, string user, string ip, string tipo) => Regista("Login", idAluno, userName, user, ip, tipo);

        public void RegistaLogOut(string idAluno, string userName, string user, string ip, string tipo) => Regista("Logout", idAluno, userName, user, ip, tipo);

        private static void Regista(string accao, string idAluno, string userName, string user, string ip, string tipo)
        {
            // idAluno must parse as an integer; otherwise int.Parse throws and no row is written.
            Sql.Execute(BdItem.Ident, "INSERT INTO LogAcessoConsulta (Accao, Fk_IdentAluno, UserName, Utilizador, IP, Tipo, Data) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                accao, int.Parse(idAluno), userName ?? "", user ?? "", ip ?? "", tipo ?? "", DateTime.Now);
        }
    }

    public static partial class RegistoFalhaEntradaConsultaFactory
    {
        public static void Save(string sessao, string ip)
        {
            // Null session or address values are stored as empty strings, stamped with the local
            // time.
            Sql.Execute(BdItem.Ident, "INSERT INTO RegistoFalhaEntradaConsulta (Sessao, IP, Data) VALUES (@p0, @p1, @p2)", sessao ?? "", ip ?? "", DateTime.Now);
        }
    }
}

namespace i9.API.InovarAlunos.Security
{
    /// <summary>The portal's sign-in sessions.</summary>
    public static partial class InovarAlunosIdentityManager
    {
        public partial class Sessao
        {
            public int Id { get; set; }
        }

        public static Sessao InitSession(int idUser, string userName, string ip, string aplicacao, bool persistente)
        {
            // RETURNING hands the new session key back through the scalar call. Unlike the other
            // text values, aplicacao is passed as given.
            var id = Sql.Scalar(BdItem.Ident,
                "INSERT INTO SessaoAlunos (Fk_Utilizador, UserName, IP, Aplicacao, Persistente, Inicio) VALUES (@p0, @p1, @p2, @p3, @p4, @p5) RETURNING Pk_Sessao",
                idUser, userName ?? "", ip ?? "", aplicacao, persistente, DateTime.Now);
            return new Sessao { Id = Convert.ToInt32(id) };
        }

        public static void ClearForSessionId(int sessionId)
        {
            // The "Fim IS NULL" condition keeps the first end time, so a repeated call or an
            // unknown id changes nothing.
            Sql.Execute(BdItem.Ident, "UPDATE SessaoAlunos SET Fim = @p1 WHERE Pk_Sessao = @p0 AND Fim IS NULL", sessionId, DateTime.Now);
        }
    }
}

namespace InovarServices.Consulta
{
    /// <summary>The portal's settings for students and guardians, kept under CONFIGINOVARALUNOS; null when none are stored.</summary>
    public partial class ConfigInovarAlunos
    {
        public const string Chave = "CONFIGINOVARALUNOS";

        public bool AutoServicoAcesso { get; set; }
        /// <summary>
        /// IsAcessoProcessoBloqueado treats missing settings as not blocked.
        /// </summary>
        public bool AcessoProcessoBloqueado { get; set; }

        /// <summary>
        /// Deserializes the model stored under Chave.
        /// </summary>
        public static ConfigInovarAlunos GetConfig() => NewModelPersistence.DeSerializeModel<ConfigInovarAlunos>(Chave);

        /// <summary>True when students may not sign in with their process credentials.</summary>
        public static bool IsAcessoProcessoBloqueado() => GetConfig()?.AcessoProcessoBloqueado ?? false;
    }
}
