/*
 * Wraps SIGE's SSO login and logout calls over REST. Constructing an instance with a SIGE token
 * calls the login endpoint at once. When SIGE returns a session whose Processo maps to a student,
 * auth is filled as a valid student login with enrolments and a new access token; otherwise auth
 * stays a fresh, unvalidated Auth. LogOut is static and only sends the logout request, ignoring
 * its reply.
 */
using System;
using System.Collections.Generic;
using System.Web;
using ConsultaAlunos.Models.Aluno;
using ConsultaAlunos.Models.Catalogo;
using ConsultaAlunos.Models.SSO;
using ConsultaAlunos.Models.SIGE;
using InovarDal.DALIDENT;
using Nancy;
using Nancy.Responses.Negotiation;
using ConsultaAlunos.Controllers.SIGE;
using static ConsultaAlunos.Controllers.LoginController;
using RestSharp;
using InovarServices.EnsinoBasico;
using ServiceStack.Text;
using static InovarServices.UtilzadoresService;

namespace ConsultaAlunos.Controllers.SIGE
{
    public class SSigi9Auth
    {
        private SsoSession sso { set; get; }
        public string Token { set; get; } = null;
        public Auth auth { get; private set; }
        public void SetAuth(Auth auth)
        {
            this.auth = auth;
        }
        public SSigi9Auth(string _Token)
        {
            Token = _Token;
            GetAuth();
            
        }
        public static void LogOut()
        {
            string url = "";
            string conf = ConfSige.GetUrl();
            if (string.IsNullOrWhiteSpace(conf)) return;
            url += "SSO/Logout?ApiKey=YOUR_SIGE_API_KEY";
            var restClient = new RestClient(conf);
                var restRequest = new RestRequest(url);
            // GET is tried first; if executing it throws, the same request is sent again as POST.
            // GetAuth follows the same pattern.
            try
            {
                restRequest.Method = RestSharp.Method.GET;
                restClient.Execute<SsoSession>(restRequest);
            }
            catch(Exception e)
            {
               restRequest.Method = RestSharp.Method.POST;
                restClient.Execute<SsoSession>(restRequest);

            }
         

        }

        private void GetAuth()
        {
            auth = new Auth();
            string url = "";
            string conf = ConfSige.GetUrl();
            // With no SIGE URL configured nothing is sent, and auth remains the fresh, not-valid
            // object created above.
            if (string.IsNullOrWhiteSpace(conf)) return;
            // A slash is added only when the base URL lacks one. For example, base "X" yields "X"
            // plus "/SSO/Login?...".
            if (!(conf[conf.Length - 1].ToString() == "/"))
                url += "/";
            url += "SSO/Login?ApiKey=YOUR_SIGE_API_KEY&Token=" + Token;
            var restClient = new RestClient(conf);
            var restRequest = new RestRequest(url);

            try
            {
                restRequest.Method = RestSharp.Method.GET;
                sso = restClient.Execute<SsoSession>(restRequest).Data;
            }
            catch (Exception e)
            {
                restRequest.Method = RestSharp.Method.POST;
                sso = restClient.Execute<SsoSession>(restRequest).Data;

            }
            // A null Data, for example from a failed or unparseable response, leaves auth
            // unvalidated.
            if (sso == null)return;
            Identificacao ident = new Identificacao(sso.Processo);
            if (ident.AlunoId > 0)
            {
                // This lookup only supplies the student's own login name; when that name is empty,
                // the SIGE Processo becomes UserName instead.
                LoginDoAluno l = new LoginDoAluno(LoginDoAluno.Columns.Fk_Aluno, ident.AlunoId);
                // This single UserData marks the login as the student themself. It is both the
                // only entry in the student list and the active permissions.
                UserData u = new UserData() { 
                    idAluno = ident.AlunoId ,
                    IsAluno = true ,
                    Parentesco = "Aluno",
                    podeJustificarFaltas = true
                };
                List<UserData> users = new List<UserData>();
                users.Add(u);
                auth.IsValid = true;
                auth.UserName = string.IsNullOrEmpty(l.Login) ? sso.Processo : l.Login;
                auth.AlunoId = ident.AlunoId;
                auth.Aluno = ident;
                auth.SetAlunos(users);
                auth.PermissoesAluno = u;
                Matricula m = new Matricula();
                auth.Matriculas = m.GetMatriculas(auth.Aluno.AlunoId);
                // The access token is created last, after the student, list and enrolments have
                // been set on auth.
                string TokenLogin = JWTCheck.CreateAccessToken(auth);
                auth.token = TokenLogin;
                auth.TokenLogin = TokenLogin;
            }
        }
    }
}
