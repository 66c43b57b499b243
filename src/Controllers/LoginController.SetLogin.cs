namespace ConsultaAlunos.Controllers
{
    public partial class LoginController
    {
        /// <summary>
        /// Signs in an identity another platform vouched for (single sign-on), as GetLogin does once the password is
        /// checked: the access is logged per student and a session starts. token is the sign-on's token (finalized with the platform already; not kept).
        /// </summary>
        public static Auth SetLogin(UserIdentity identity, string ip, string token)
        {
            var login = new LoginController();
            var auth = login.GetAuth(identity);
            login.RegistaAcesso(identity, auth, identity.UserName, ip, true);
            if (auth.IsValid)
            {
                var session = i9.API.InovarAlunos.Security.InovarAlunosIdentityManager.InitSession(auth.IdUser, auth.UserName, ip, "InovarConsulta", false);
                auth.SessionId = session.Id;
            }
            return auth;
        }
    }
}
