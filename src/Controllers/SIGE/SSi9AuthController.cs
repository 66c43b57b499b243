/*
 * Builds the URL that sends a signed-in user on to SIGE for one of their students. GetRedirect
 * checks access to the student and wraps the student, relationship and user in an SsoSession.
 * StateToken.Generate turns that session into a token string, which is appended as a query
 * parameter to the configured SIGE URL.
 */
using ConsultaAlunos.Models.Aluno;
using ConsultaAlunos.Models.Catalogo;
using ConsultaAlunos.Models.SSO;
using ConsultaAlunos.Models.SIGE;
using InovarServices.EnsinoBasico;
using Nancy;
using static ConsultaAlunos.Controllers.LoginController;
using Nancy.Responses.Negotiation;
using System;
using System.Web;
using ServiceStack.Text;
using static InovarServices.UtilzadoresService;
using ConsultaAlunos.Controllers.Helpers;


namespace ConsultaAlunos.Controllers.SIGE
{
    public class SSi9AuthController : NancyModule
    {
        public SSi9AuthController()
        {
            Get["api/sgi9auth/Redirect/{idAluno}"] = p => GetRedirect(p.idAluno);
        }

        private Negotiator GetRedirect(int idAluno)
        {
            Uri theUri = HttpContext.Current.Request.Url;
            UserIdentity u = (UserIdentity)Context.CurrentUser;
            AllowedStudent.ByIdAluno(idAluno, u);

            //para ver quem esta a mexer nos sed
            string ip= HttpContext.Current.Request.UserHostAddress;
            LogService log = new LogService(u.UserName,ip);

            UserData ParentescoAluno = u.GetAluno(idAluno);
            // A user who gets past the access check but has no entry for this student gets 401
            // instead of a token.
            if (ParentescoAluno == null) return this.Negotiate.WithStatusCode(HttpStatusCode.Unauthorized);
            
            log.SetLog("4", " Entrei GetRedirect()");
            SsoSession token = new SsoSession(idAluno, ParentescoAluno.Parentesco, u);
            log.SetLog("4", " Entrei GetRedirect()");
            // This string is what SSi9AuthOpenController later turns back into the same session
            // through StateToken.GetCacheSession.
            string sResult = StateToken.Generate(token);
            log.SetLog("inovar_redirect_sige", " Entrei GetRedirect()");
            log.SetLog("idAluno", idAluno);
            
            string url = "";
            string conf = ConfSige.GetUrl();
            // With no SIGE URL configured, the request's own URL is returned as the model instead
            // of a redirect target.
            if (string.IsNullOrWhiteSpace(conf))
                return this.Negotiate.WithModel(theUri);

            // A trailing slash is dropped so the token joins cleanly. For example, "X/" becomes
            // "X", giving "X?token=...".
            if (conf[conf.Length - 1].ToString() == "/")
                conf = conf.Substring(0, conf.Length - 1);

            log.SetLog("inovar_redirect_sige", "Tenho o url do SIGE: " + conf);
            log.SetLog("inovar_redirect_sige", "Vou sair do GetRedirect()");
            url = conf + "?token=" + sResult;
            return this.Negotiate.WithModel(url);
        }

    }
}
