/*
 * Handles the return leg of single sign-on with SIGE. The Token route resolves a state token made
 * by SSi9AuthController back into its cached SsoSession, and the logout route forwards to SIGE's
 * logout. The main route takes a SIGE token and this application's state token and validates the
 * SIGE side through SSigi9Auth. It returns an Auth for the original application user when that
 * user is still valid and linked to the student. Otherwise it returns the SIGE-derived student
 * login, or null when neither applies.
 */
using ConsultaAlunos.Models.Aluno;
using ConsultaAlunos.Models.Catalogo;
using ConsultaAlunos.Models.SSO;
using ConsultaAlunos.Models.SIGE;
using InovarServices.EnsinoBasico;
using Nancy;
using static ConsultaAlunos.Controllers.LoginController;
using Nancy.Responses.Negotiation;
using System.Web;
using ServiceStack.Text;
using static InovarServices.UtilzadoresService;
using ConsultaAlunos.Controllers.Helpers;
using System.Security.Policy;
using InovarDal.DALIDENT;

namespace ConsultaAlunos.Controllers.SIGE
{
    public class SSi9AuthOpenController : NancyModule
    {
        
        public SSi9AuthOpenController()
        {
            Get["api/sgi9auth/Token/{stateToken}"] = p => GetStateToken(p.stateToken);
           
            Get["api/sgi9auth/{stateToken}/{tokenInovar}"] = p => GetAuth(p.stateToken, p.tokenInovar);
            Get["api/sgi9auth/lougout"]= p => LogOut();
        }

        private Negotiator GetStateToken(string sT)
        {
            LogService log = new LogService("Token","");
            log.SetLog("Inovar_redirect_Sige", " Entrei GetStateToken()");
            // This returns whatever the cache holds for the token and, unlike GetAuth, leaves the
            // token in place.
            SsoSession ret = StateToken.GetCacheSession(sT);
            return this.Negotiate.WithModel(ret);
        }
        private Negotiator LogOut()
        {
            LogService log = new LogService("Token","");
            log.SetLog("Sige_redirect_inovar", " Entrei GetAuth LogOut()");
            SSigi9Auth.LogOut();
            return this.Negotiate.WithStatusCode(HttpStatusCode.OK);
        }
        private Negotiator GetAuth(string sT, string sti)
        {

            
            LogService log = new LogService("Token", "");
            
            // Any SIGE session is logged out first; the SSigi9Auth constructor then performs the
            // login call for the new SIGE token immediately.
            SSigi9Auth.LogOut();
            SSigi9Auth sso = new SSigi9Auth(sT);
            SsoSession ssoInovar = StateToken.GetCacheSession(sti);
            // The session is read before its token is removed, so ssoInovar still holds it for the
            // checks below.
            StateToken.RemoveToken(sti);
            Auth auth = null;

            if (sso != null)
                if (sso.auth != null && sso.auth.IsValid)
                {
                    // If the cached user is not an Auth, the as-cast yields null and control falls
                    // to the SIGE-login branch.
                    Auth userInovar = ssoInovar.Utilizador as Auth;
                    
                    if (userInovar != null && userInovar.IsValid && userInovar.IsAcesso)
                    {
                        
                        // When the application user is valid but not linked to this student,
                        // neither branch sets auth, so the response model is null.
                        if (userInovar.AlunoExists(ssoInovar.IDAluno))
                        {
                            // The student is re-identified from the session's Processo, and only a
                            // positive AlunoId lets the login proceed.
                            Identificacao ident = new Identificacao(ssoInovar.Processo);
                            if (ident.AlunoId > 0)
                            {
                                Matricula m = new Matricula();
                                var matriculas = m.GetMatriculas(ident.AlunoId);
                                userInovar.PermissoesAluno = userInovar.GetAluno(ident.AlunoId);
                                // A fresh access token is created for the restored user. It is
                                // stored in both token fields and set as the request's
                                // Authorization header alongside CurrentUser.
                                string TokenLogin = JWTCheck.CreateAccessToken(userInovar);
                                userInovar.token = TokenLogin;
                                userInovar.TokenLogin = TokenLogin;
                                userInovar.Aluno = ident;
                                userInovar.Matriculas = matriculas;

                                Context.CurrentUser = userInovar;
                                Context.Request.Headers.Authorization = userInovar.TokenLogin;
                                auth = userInovar;
                                log.SetLog("Sige_redirect_inovar 1", " vou fazer login do: " + userInovar.AlunoId + " - " + userInovar.UserName);

                            }

                        }
                    }
                    else
                    {
                        // This is the fallback: the student login built by SSigi9Auth from SIGE's
                        // reply is used instead.
                        Context.CurrentUser = sso.auth;
                        auth = sso.auth;
                        log.SetLog("Sige_redirect_inovar", " vou fazer login do: " + sso.auth.AlunoId + " - " + sso.auth.UserName);

                    }


                }

            return this.Negotiate.WithModel(auth);
        }

    }
}
