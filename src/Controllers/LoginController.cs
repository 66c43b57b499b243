/*
 * Authenticates a user against several credential sources and turns the resulting identity into an
 * Auth object carrying student data and a session id. GetLogin calls GetUserIdentity, which tries
 * TryOtherLogin, TryStudent (unless process access is blocked in config), TryAdmin and TryInovar
 * in that order. It copies the identity into an Auth, logs access per linked student through
 * RegistaAcesso, resets the attempt counters and, when the Auth is valid, starts a session. The
 * constructor registers routes for password changes, logout and fetching rules from a remote
 * client. The caller's IP is read from proxy headers, falling back to the connection address.
 */
namespace ConsultaAlunos.Controllers
{
    using RestSharp;
    using ConsultaAlunos.Models;
    using ConsultaAlunos.Models.Aluno;
    using Nancy;
    using Nancy.ModelBinding;
    using System;
    using System.Collections.Generic;
    using InovarDal.DataAcessFactorys;
    using InovarMais.Core.Ext;
    using InovarMais.Core.Extensions;
    using InovarMais.Core.Extensions.NancyExt;
    using InovarMais.Core.Extensions.Checks;
    using System.Linq;
    using system = InovarMais.Core.Extensions.system;
    using InovarServices;
    using InovarServices.Consulta;
    using static InovarServices.UtilzadoresService;
    using System.Web.Security;
    using InovarMais.Recaptcha.Validation;
    using Newtonsoft.Json.Linq;
    using static ConsultaAlunos.Controllers.ResetController;
    using InovarMais.Core.Shared;
    using InovarDal.IdentOrmModel;

    /// <summary>
    /// Controller do login e logout
    /// </summary>
    public partial class LoginController : Nancy.NancyModule
    {
        /// <summary>
        /// Checks the three forwarding headers in a fixed order and returns the first non-empty
        /// value. Matching ignores case because both the header keys and the candidate names are
        /// upper-cased. The lookup into values assumes Keys and Values enumerate in the same order.
        /// </summary>
        internal static string GetCallerIPFromHeaders(Nancy.NancyContext context)
        {
            // A missing context or request yields an empty string instead of an exception.
            if (context == null || context.Request == null) return "";
            var upperKeys = (from x in context.Request.Headers.Keys select x.ToUpper()).ToArray();
            var values = context.Request.Headers.Values.ToArray();
            var headersToTry = new[] {
                "CF-Connecting-IP".ToUpper(), //cloudFlare
                "True-Client-IP".ToUpper(), //cloudFlare enterprise
                "X-Forwarded-For".ToUpper(), //Proxies e outros casos
                };
            foreach (var key in headersToTry)
            {
                if (!upperKeys.Contains(key)) continue;
                // The position of the upper-cased key in upperKeys picks that header's value list
                // from values, and only its first entry is used.
                var linkedIP = values[Array.IndexOf(upperKeys, key)].FirstOrDefault();
                if (!string.IsNullOrEmpty(linkedIP)) return linkedIP;
            }
            // Reached only when no forwarding header has a value, so the direct connection address
            // is used.
            return context.Request.UserHostAddress;
        }

        /// <summary>
        /// Any exception during the header lookup becomes the fixed marker "no_userhostaddress", so
        /// a bad header never fails the request that needs the IP.
        /// </summary>
        public static string GetCallerIP(Nancy.NancyContext context)
        {
            try
            {
                return GetCallerIPFromHeaders(context);
            }
            catch
            {
                return "no_userhostaddress";
            }
        }

        /// <summary>
        /// Every source is tried and none stops the others; each non-null result overwrites the
        /// previous one. Precedence therefore runs TryInovar, then TryAdmin, then TryStudent, then
        /// TryOtherLogin. Null is returned only when all sources reject the credentials.
        /// </summary>
        private UserIdentity GetUserIdentity(string login, string pw, Nancy.NancyContext context)
        {
            UserIdentity uddentity = null;

            var sprinterLogin = this.TryOtherLogin(login, pw);
            if (sprinterLogin != null) uddentity = sprinterLogin;

            // When the config blocks process access, student credentials are never checked, so
            // students can only enter through the other sources.
            if(!ConfigInovarAlunos.IsAcessoProcessoBloqueado()){
                var studentIdent = this.TryStudent(login, pw);
                if (studentIdent != null) uddentity = studentIdent;
            }
            

            var adminIdent = this.TryAdmin(login, pw);
            if (adminIdent != null) uddentity = adminIdent;

            var inovarIdent = this.TryInovar(login, pw, context);
            if (inovarIdent != null) uddentity = inovarIdent;

            return uddentity;
        }
        /// <summary>
        /// A null identity gives an Auth built with its default constructor instead of null.
        /// </summary>
        private Auth GetAuth(UserIdentity userIdentity)
        {
            if (userIdentity == null) return new Auth();
            return new Auth
            {
                IdUser = userIdentity.IdUser,
                AlunoId = userIdentity.AlunoId,
                Claims = userIdentity.Claims,
                IsAdmin = userIdentity.IsAdmin,
                IsInovar = userIdentity.IsInovar,
                IsAcesso = userIdentity.IsAcesso,
                IsValid = userIdentity.IsValid,
                UserName = userIdentity.UserName,
                Alunos = userIdentity.Alunos,
                IdsAlunos = userIdentity.IdsAlunos
            };
        }

        /// <summary>
        /// Convidado ou Aluno
        /// </summary>
        /// <param name="userIdentity"></param>
        /// <param name="auth"></param>
        /// <param name="user"></param>
        /// <param name="ip"></param>
        private bool RegistaAcesso(UserIdentity userIdentity, Auth auth, string user, string ip, bool isLogin)
        {
            ConsultaLogger logger = new ConsultaLogger();
            // With no linked student ids nothing is logged and false is returned.
            var idsAlunos = userIdentity.GetIdsAlunos();
            if (idsAlunos == null || !idsAlunos.Any()) { return false; }
            // Adds the identity's own student id when it is non-zero and not yet listed, so a
            // direct student login is logged against that student.
            if (userIdentity.AlunoId != 0 && !idsAlunos.Contains(userIdentity.AlunoId)) { idsAlunos.Add(userIdentity.AlunoId); }
            // Only valid identities that are not IsInovar are logged, with one login or logout
            // entry per student id.
            if (auth.IsValid && !auth.IsInovar)
            {
                foreach (var idAluno in idsAlunos)
                {
                    var tipo = "";
                    var alunoDados = userIdentity.GetAluno(idAluno);
                    // The type text is the relationship plus an E.E suffix when IsEE. For example,
                    // Parentesco "Aluno" with IsEE false gives "Aluno".
                    if (alunoDados != null) tipo = $"{alunoDados.Parentesco}{(alunoDados.IsEE ? " (E.E)" : "")}";
                    if (isLogin)
                        logger.RegistaLogin(idAluno.ToString(), userIdentity.UserName, user, ip, tipo);
                    else
                        logger.RegistaLogOut(idAluno.ToString(), userIdentity.UserName, user, ip, tipo);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Acts on Context.CurrentUser: it clears that user's session in the identity manager, then
        /// logs a logout for each linked student. Any exception yields false.
        /// </summary>
        private bool SaveLogOut(string idAluno, string idUtilizador, string user, string ip)
        {
            try
            {
                // A null current user survives the cast and GetAuth, but RegistaAcesso then throws
                // on it, which the catch turns into false.
                Auth currentUser = (Auth)Context.CurrentUser;
                var auth = GetAuth(currentUser);
                if (currentUser != null) i9.API.InovarAlunos.Security.InovarAlunosIdentityManager.ClearForSessionId(currentUser.SessionId);
                return RegistaAcesso(currentUser, auth, user, ip, false);
            }
            catch (Exception ex)
            {
                ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Returns null when every source rejects the credentials, and callers record that failure.
        /// Otherwise it logs access, loads the student's data for direct student logins, and resets
        /// the LogInManager counter for sessionId and the FailedAttemptsManager counter for login.
        /// A session is started only when the Auth is valid.
        /// </summary>
        public Auth GetLogin(string login, string pw, string ip, string user, Nancy.NancyContext context, string sessionId)
        {
            var userIdentity = GetUserIdentity(login, pw, context);
            if (userIdentity == null)
                return null;
            
            var auth = GetAuth(userIdentity);
            
            this.RegistaAcesso(userIdentity, auth, userIdentity.UserName, ip, true);

            // Only TryStudent sets a non-zero AlunoId; guardian logins from TryOtherLogin set it
            // to 0 and skip this block.
            if (auth.AlunoId > 0 && auth.IsValid) //adicionar os dados do aluno ao auth
            {
                var newAluno = new Identificacao();
                var matricula = new Matricula();
                newAluno.Load(auth.AlunoId, auth.UserName, false);
                var listaMatriculas = matricula.GetMatriculas(auth.AlunoId);
                auth.Aluno = newAluno;
                auth.Matriculas = listaMatriculas;
                auth.PermissoesAluno = userIdentity.GetAluno(auth.AlunoId);
            }

            // Success is recorded for any non-null identity, before IsValid is checked.
            LogInManager.RegisterLoginSuccess(sessionId);
            FailedAttemptsManager.RegisterLoginSuccess(login);

            if (auth.IsValid)
            {
                //Iniciar sessão aqui
                var session = i9.API.InovarAlunos.Security.InovarAlunosIdentityManager.InitSession(auth.IdUser, auth.UserName, ip, "InovarConsulta", false);
                // SaveLogOut later reads this SessionId to clear the session.
                auth.SessionId = session.Id;
            }

            return auth;
        }

        /// <summary>
        /// Body of the login routes; ResetController expects all three fields Base64-encoded.
        /// </summary>
        public class AuthForPost
        {
            public string username { get; set; }
            public string password { get; set; }
            public string sessionId { get; set; }
        }

        /// <summary>
        /// UserIdentity extended with the student, enrollments and permissions filled by GetLogin,
        /// the session id, and the token set by the login routes. SaveLogOut casts
        /// Context.CurrentUser to this type.
        /// </summary>
        public class Auth : UserIdentity
        {
            public Identificacao Aluno { get; set; }
            public List<Matricula> Matriculas { get; set; }
            public string token { get; set; }
            public string TokenLogin { get; set; }

            public UserData PermissoesAluno { get; set; }

            public int SessionId { get; set; }
        }

        private class PasswdChange
        {
            public string OldPasswd { get; set; }
            public string NewPasswd { get; set; }
        }

        /// <summary>
        /// Also bound by ResetController for credential requests, resets and failure registration;
        /// registFailure reads only UserEmail.
        /// </summary>
        public class PasswdChangeAcesso
        {
            public string UserEmail { get; set; }
            public string OldPass { get; set; }
            public string NewPass { get; set; }
        }

        public class UserBurned
        {
            public string UserEmail { get; set; }
        }

        /// <summary>
        /// Construtor que inicializa o controller
        /// </summary>
        public LoginController()
        {
            // Credentials passed in the URL are always refused with 403.
            Get["api/login/{login}/{pw}"] = _ =>
            {
                return Nancy.HttpStatusCode.Forbidden;
            };

            //Alterar a senha
            Post["api/login/passwd"] = _ =>
            {
                var request = this.Bind<PasswdChange>();
                // The outcome is in the body's Status, since the HTTP status sent is always 200.
                var ret = TryChangePasswd(request);
                return Response.AsJson(ret, Nancy.HttpStatusCode.OK);
            };

            //Alterar a senha ACESSO ONLINE
            Post["api/login/passwdAcesso"] = _ =>
            {
                var request = this.Bind<PasswdChangeAcesso>();
                // Sent with 200; the real outcome is in the ApiResponse's own OK and StatusCode.
                var ret = TryChangePasswdAcesso(request);
                return Response.AsJson(ret, Nancy.HttpStatusCode.OK);
            };

            //Fim de sessão
            Get["api/login/logoutMade/{idAluno}/{userName}"] = p =>
            {
                // Both idUtilizador and user come from the userName segment. The logout itself
                // acts on Context.CurrentUser.
                string idAluno = p.idAluno;
                string idUtilizador = p.userName;
                string user = p.userName;
                string ip = GetCallerIP(this.Context);
                var res = this.SaveLogOut(idAluno, idUtilizador, user, ip);
                return Response.AsJson(res, Nancy.HttpStatusCode.OK);
            };

            //Regras
            Get["api/login/rules"] = p =>
            {
                // Rules come from the remote Alunos client, and the raw response content is
                // returned unchanged.
                var client = ConsultaAlunos.Models.Request.GetClient(InovarMais.Core.Shared.AppItem.Alunos);

                if (client == null)
                {
                    // The assignment expression evaluates to the status code, so the route returns
                    // that bare BadRequest status.
                    return ((Nancy.Response)"[]").StatusCode = Nancy.HttpStatusCode.BadRequest;
                }
                var restRequest = new RestRequest("api/schoolapp/rules", Method.GET);
                var resp = client.Execute(restRequest);
                return resp.Content;
            };

        }

        //Tentativa de Login Inovar
        private UserIdentity TryInovar(string user, string pass, Nancy.NancyContext context)
        {
            var ip = GetCallerIP(context);
            var address = new Entidade.EscolaController().GetNomeEscola();
            // Only the user value is validated, together with the caller IP and school name, each
            // replaced by an empty string when blank.
            var resoult = InovarLoginManager.Validate(user, InovarMais.Core.Shared.AppItem.ConsultaAlunos, string.IsNullOrWhiteSpace(ip) ? "" : ip, string.IsNullOrWhiteSpace(address) ? "" : address);
            if (resoult.Valid)
            {
                // A valid result gives an admin identity marked IsInovar with user and
                // administrator claims; IsInovar makes RegistaAcesso skip logging.
                return new UserIdentity
                {
                    IsAdmin = true,
                    IsInovar = true,
                    UserName = resoult.UserName,
                    IsValid = true,
                    Claims = new string[] { (AcessoMenusAlunos.Perfis.Utilizador).GetDescription(), (AcessoMenusAlunos.Perfis.Administrador).GetDescription() }
                };
            }            
            return null;
        }

        //Tentativa de Login do Administrador
        private UserIdentity TryAdmin(string user, string pass)
        {
            // After the membership check, the user must hold the administrator role; the names are
            // compared case-insensitively by lower-casing both sides.
            if (!InovarMembership.ValidateUser(user, pass)) { return null; }

            var listaRoles = Roles.GetRolesForUser(user).ToList<string>();
            if (!listaRoles.Exists(x => x.ToLower() == AcessoMenusAlunos.Perfis.Administrador.GetDescription().ToLower()))
                return null;
            var identity = new UserIdentity
            {
                IsAdmin = true,
                IsInovar = false,
                UserName = user,
                IsValid = true,
                Claims = listaRoles
            };
            return identity;
        }

        //Tentativa de Login do Aluno, EE ou Admin
        private UserIdentity TryStudent(string user, string pass)
        {
            // On success the identity gets a single UserData entry for the student itself, with
            // absence justification allowed. That entry makes RegistaAcesso log one entry typed
            // "Aluno".
            InovarServices.Consulta.LoginManager LM = new InovarServices.Consulta.LoginManager();
            if (!LM.TryLogin(user, pass)) { return null; }
            var identity = new UserIdentity
            {
                AlunoId = LM.Ident.Pk_IdentAluno,
                IsAdmin = false,
                IsInovar = false,
                UserName = user,
                IsValid = true,
                Claims = Roles.GetRolesForUser(user)
            };
            var lst1 = new List<UserData>();
            lst1.Add(
                new UserData
                {
                    idAluno = LM.Ident.Pk_IdentAluno,
                    podeJustificarFaltas = true,
                    IsAluno = true,
                    Parentesco = "Aluno"
                }
                );
            identity.SetAlunos(lst1);


            return identity;

        }


        /// <summary>
        /// Handles users linked to students through permission records. Entries with student id 0
        /// are dropped, and null is returned if none remain. The remaining entries are then
        /// narrowed to students enrolled in active years. Any exception yields null, so
        /// GetUserIdentity simply moves on to the next source.
        /// </summary>
        private UserIdentity TryOtherLogin(string user, string pass)
        {
            try
            {
                var UtilizadorData = UtilzadoresService.GetUserData(user, pass);

                if (UtilizadorData == null)
                    return null;

                UtilizadorData.PermissoesAlunos.RemoveAll(x => x.idAluno == 0);

                if (!UtilizadorData.PermissoesAlunos.Any())
                    return null;

                UserIdentity newUser = new UserIdentity()
                {
                    IdUser = UtilizadorData.UserId,
                    AlunoId = 0,
                    IsAdmin = false,
                    IsInovar = false,
                    UserName = user,
                    IsValid = true,
                    IsAcesso = true,
                    Claims = Roles.GetRolesForUser(user)
                };

                // This filter runs after the emptiness check, so the identity can end up with no
                // students; RegistaAcesso then logs nothing.
                var newLst = UtilizadorData.PermissoesAlunos.FindAll(x => Matricula.TemMatriculaNosAnosAtivos(x.idAluno));

                newUser.SetAlunos(newLst);

                return newUser;
            }
            catch
            {
                return null;
            }
        }

        private CustomResponse TryChangePasswd(PasswdChange data)
        {
            //verifica antiga
            var credencial = new Credencials();
            // The old password is checked by looking up the student id for the current user; an id
            // of 0 or less means it did not match.
            var idAluno = credencial.GetStudentId(Context.CurrentUser.UserName, data.OldPasswd);
            if (idAluno <= 0)
                return new CustomResponse { Aviso = "Senha antiga incorreta.", Status = InternalStatus.Warning };
            //verifica nova
            if (!credencial.PasswdOkLength(data.NewPasswd))
                return new CustomResponse { Aviso = "A senha é demasiado curta (mínimo {0} caracteres).".FormatWith(8), Status = InternalStatus.Warning };
            //n testa caracteres, por enquanto
            var ip = Context.Request.UserHostAddress;
            // Saves with Request.UserHostAddress directly rather than GetCallerIP.
            credencial.Set(idAluno, Context.CurrentUser.UserName, data.NewPasswd, ip);
            return new CustomResponse { Aviso = "As suas alterações foram gravadas. Use as novas credênciais a partir da próxima visita.", Status = InternalStatus.Success };
        }

        /// <summary>
        /// A valid change gives OK with 200. Otherwise, a message containing "autorizado" in any
        /// case maps to 401 and anything else, including a null message, maps to 304.
        /// </summary>
        private ApiResponse TryChangePasswdAcesso(PasswdChangeAcesso data)
        {
            var resp = UtilzadoresService.TryChangePassword(data.UserEmail, data.OldPass, data.NewPass);
            if (resp.IsValid)
                return new ApiResponse { OK = true, StatusCode = Nancy.HttpStatusCode.OK };
            else
            {
                //Status that already exist ou not autenticated
                var resposta = !string.IsNullOrWhiteSpace(resp.Message) && resp.Message.IndexOf("autorizado", StringComparison.OrdinalIgnoreCase) >= 0;
                return new ApiResponse { OK = false, StatusCode = resposta ? Nancy.HttpStatusCode.Unauthorized : Nancy.HttpStatusCode.NotModified, Message = resp.Message };
            }
           
        }
    }
}
