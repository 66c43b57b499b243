/*
 * Registers public login endpoints: credential requests and resets forwarded to a remote client, a
 * Base64 user login, a token login, failure tracking and reCAPTCHA helpers. The user login decodes
 * its fields, refuses blocked users, delegates to LoginController.GetLogin and, on success, adds a
 * JWT to the returned Auth; a failure is logged and counted. A nested LoginManager subclass
 * exposes reCAPTCHA validation, and ApiResponse is also returned by LoginController.
 */
namespace ConsultaAlunos.Controllers
{
    using ConsultaAlunos.Models;
    using InovarDal;
    using InovarMais.Core;
    using InovarMais.Core.Ext;
    using InovarMais.Core.Extensions;
    using InovarMais.Recaptcha.Validation;
    using Nancy;
    using Nancy.ModelBinding;
    using RestSharp;
    using System;

    /// <summary>
    /// Controller do login e logout
    /// </summary>
    public class ResetController : Nancy.NancyModule
    {
        private static string GetMsgAcessoBloqueado()
        {
            // Reads MinutesToWait from FailedAttemptsManager's config, so the text states the
            // configured block length.
            var waitMinutes = FailedAttemptsManager.C.MinutesToWait;
            return string.Format("Devido a ter falhado o login e/ou a password demasiadas vezes, a conta ficou bloqueada durante {0} minutos.", waitMinutes);
        }

        internal class LoginManager : LogInManager
        {
            /// <summary>
            /// Passes the login and a callback that resets that login's success counter.
            /// </summary>
            public LoginManager(string login) : base(login, () => LogInManager.RegisterLoginSuccess(login)) { }

            protected override void ValidateRequest() { }

            public static bool IsRecaptchaValid(string EncodedResponse, string hostAddress)
            {
                return SimpleValidationManager.ValidateRecaptcha(EncodedResponse, hostAddress);
            }
        }

        public class ReCapKey
        {
            public string Key { get; set; }
        }

        /// <summary>
        /// Construtor que inicializa o controller
        /// </summary>
        public ResetController()
        {
            //Pedido de request de novas credenciais
            this.Post["api/login/requestAcesso"] = _ =>
            {
                // The body is forwarded as JSON, and content is returned only for a remote 200;
                // any other status yields null.
                var request = this.Bind<LoginController.PasswdChangeAcesso>();
                var client = ConsultaAlunos.Models.Request.GetClient(InovarMais.Core.Shared.AppItem.Alunos);

                if (client == null)
                {
                    return ((Nancy.Response)"[]").StatusCode = Nancy.HttpStatusCode.BadRequest;
                }
                var restRequest = new RestRequest("api/schoolapp/requestAcesso", Method.POST);
                restRequest.AddJsonBody(request);
                var resp = client.Execute<ApiResponse>(restRequest);
                if (resp.StatusCode == System.Net.HttpStatusCode.OK)
                    return resp.Content;
                return null;
            };

            //Pedido de mudar as credenciais de acesso
            this.Post["api/login/reset"] = _ =>
            {
                var request = this.Bind<LoginController.PasswdChangeAcesso>();
                var client = ConsultaAlunos.Models.Request.GetClient(InovarMais.Core.Shared.AppItem.Alunos);
                if (client == null)
                {
                    return ((Nancy.Response)"[]").StatusCode = Nancy.HttpStatusCode.BadRequest;
                }
                var restRequest = new RestRequest("api/schoolapp/resetpassword", Method.POST);
                restRequest.AddJsonBody(request);
                var resp = client.Execute<ApiResponse>(restRequest);
                // Unlike requestAcesso, the content is returned whatever the remote status.
                return resp.Content;
            };

            Post["api/loginFU"] = _ =>
            {
                var data = this.Bind<LoginController.AuthForPost>();
                // Each field is Base64 decoded as UTF-8, so "YWJj" becomes "abc". Invalid Base64
                // throws FormatException, and a null field throws ArgumentNullException.
                var encoding = System.Text.Encoding.GetEncoding("UTF-8");

                var username = encoding.GetString(Convert.FromBase64String(data.username));
                var password = encoding.GetString(Convert.FromBase64String(data.password));
                var sessao = encoding.GetString(Convert.FromBase64String(data.sessionId));

                // An empty password is rejected before the block check.
                if (StringExt.NullOrWhiteSpace(password))
                    return this.Negotiate.WithStatusCode(Nancy.HttpStatusCode.Unauthorized);

                // A blocked user gets 401 carrying the wait message.
                if (FailedAttemptsManager.IsBlocked(username))
                    return this.Negotiate.WithStatusCode(Nancy.HttpStatusCode.Unauthorized).WithModel(GetMsgAcessoBloqueado());

                var ip = LoginController.GetCallerIP(Context);
                // A new LoginController is built only to call GetLogin with this module's Context.
                // The decoded username also serves as the user string, and sessao as the session
                // id.
                LoginController login = new LoginController();
                var auth = login.GetLogin(username, password, ip, username, Context, sessao);
                if (auth == null)
                {
                    // Registar log de falha de entrada no sistema
                    InovarDal.DataAcessFactorys.RegistoFalhaEntradaConsultaFactory.Save(sessao, ip);

                    FailedAttemptsManager.RegisterLoginFailure(username);
                    return this.Negotiate.WithStatusCode(Nancy.HttpStatusCode.Unauthorized);
                }

                // The token is built from the full Auth after GetLogin has filled it.
                auth.token = JWTCheck.CreateAccessToken(auth);
                return this.Negotiate.WithStatusCode(Nancy.HttpStatusCode.OK).WithContentType("application/json").WithModel(auth);
            };

            Post["api/loginClientes"] = _ =>
            {
                var data = this.Bind<LoginController.AuthForPost>();
                // Fields are decoded as ISO-8859-1, and only the password is used afterwards: it
                // carries query arguments holding the token. A token that is not accepted gives
                // 401.
                var encoding = System.Text.Encoding.GetEncoding("iso-8859-1");
                var username = encoding.GetString(Convert.FromBase64String(data.username));
                var password = encoding.GetString(Convert.FromBase64String(data.password));
                if (StringExt.NullOrWhiteSpace(password))
                    return this.Negotiate.WithStatusCode(Nancy.HttpStatusCode.Unauthorized);

                var ip = LoginController.GetCallerIP(Context);
                var token = InovarLoginManager.GetTokenFromQueryArgs(password);
                if (!InovarLoginManager.IsTokenInovar(token))
                    return this.Negotiate.WithStatusCode(Nancy.HttpStatusCode.Unauthorized);

                var login = new LoginController();
                // The token serves as login, password, user and session id. GetUserIdentity still
                // tries every source with it, and TryInovar validates it as the user value.
                var auth = login.GetLogin(token, token, ip, token, Context, token);
                if (auth == null)
                {
                    // Registar log de falha de entrada no sistema
                    InovarDal.DataAcessFactorys.RegistoFalhaEntradaConsultaFactory.Save("Admin - Inovar", ip);
                    
                    return this.Negotiate.WithStatusCode(Nancy.HttpStatusCode.Unauthorized);
                }
                
                auth.token = JWTCheck.CreateAccessToken(auth);
                return this.Negotiate.WithStatusCode(Nancy.HttpStatusCode.OK).WithContentType("application/json").WithModel(auth);
            };

            Post["api/login/registFailure"] = p =>
            {
                var data = this.Bind<LoginController.PasswdChangeAcesso>();

                // Registers the failure with LogInManager by email, which is separate from the
                // FailedAttemptsManager counter used by loginFU.
                LogInManager.RegisterLoginFailure(data.UserEmail);

                return Nancy.HttpStatusCode.OK;
            };

            Post["api/login/isUserBurned"] = p =>
            {
                var data = this.Bind<LoginController.UserBurned>();

                var result = LogInManager.IsSuspect(data.UserEmail);

                return new { result };
            };

            Get["api/login/getReCapKey/"] = p =>
                {
                    // Exposes the configured site key so the client can render the challenge.
                    var key = SimpleValidationManager.C.SiteKey;

                    return new { key };
                };

            Post["api/login/validReCapKey/"] = p =>
            {
               var key = this.Bind<ReCapKey>();

                // Validates using Request.UserHostAddress rather than GetCallerIP.
                var result = LoginManager.IsRecaptchaValid(key.Key, Request.UserHostAddress);

                return new { valid = result };
            };
        }


        /// <summary>
        /// Carries the outcome in the body: OK, an HTTP status and an optional message.
        /// </summary>
        public class ApiResponse
        {
            public bool OK { get; set; }
            public Nancy.HttpStatusCode StatusCode { get; set; }
            public string Message { get; set; }
        }
    }
}
