/*
 * Exercises the SIGE single sign-on through the API. A signed-in guardian asks the Redirect route
 * for one student and gets SIGE's address carrying a state token. The Token route turns that state
 * into the session SIGE reads, and SIGE's own sign-in returns a token. That token, paired with the
 * state, is exchanged at the sgi9auth route for the portal user. Each test first resets the shared
 * data with Dados, and the database collection keeps these tests from running in parallel with
 * others in it.
 */
using System.Configuration;
using System.IO;
using System.Net;
using System.Web;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Newtonsoft.Json.Linq;
using Xunit;
using HttpStatusCode = Nancy.HttpStatusCode;

namespace ConsultaAlunos.Tests
{
    /// <summary>The SIGE sign-in: the portal's state token, SIGE's (its stand-in's) session, the sign-in back and the logout.</summary>
    [Collection("database")]
    public class SigeTests
    {
        /// <summary>
        /// SIGE's base address is the students' host plus "sige/". Dados stores it as the school's
        /// URLSige and EntraNoSige posts to it, so both use the same value.
        /// </summary>
        private static readonly string Sige = ConfigurationManager.AppSettings["Ligacoes.Alunos"] + "sige/";

        /// <summary>LoginTests' students (Ana's sign-in name "ana") and guardian; SIGE's address in the regular school's settings.</summary>
        private static void Dados()
        {
            LoginTests.Dados();
            // Settings and log are emptied before the insert, so school 1 ends up with exactly one
            // URLSige row.
            Program.Clear(BdItem.basico, "Configuracao");
            Program.Clear(BdItem.Mensagens, "Log");
            SQL.Execute(BdItem.basico, "INSERT INTO Configuracao (Fk_Escola, URLSige) VALUES (1, @p0)", Sige);
        }

        /// <summary>The redirect route reads the ASP.NET request its host gives it.</summary>
        private static (HttpStatusCode Status, string Body) Redirect(int idAluno, string token)
        {
            // The route reads HttpContext.Current, so a request for the same path is set up first.
            // The finally puts null back so later calls do not see this request.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/api/sgi9auth/Redirect/" + idAluno, ""), new HttpResponse(TextWriter.Null));
            try { var r = Program.Send("GET", "/api/sgi9auth/Redirect/" + idAluno, token: token); return (r.Status, r.Body); }
            finally { HttpContext.Current = null; }
        }

        /// <summary>
        /// Keeps everything after "?token=" (7 characters) and trims the JSON quotes, so a body
        /// ending in "?token=abc" followed by a quote gives abc.
        /// </summary>
        private static string EstadoDe(string endereco) => endereco.Substring(endereco.IndexOf("?token=") + 7).Trim('"');

        /// <summary>SIGE signs in the session it read from the portal; its own token.</summary>
        private static string EntraNoSige(string sessao) => (string)JObject.Parse(new WebClient().UploadString(Sige + "SSO/Sessao", sessao))["Token"];

        [Fact]
        public void Redirect_GivesSigesAddressWithAStateTokenForTheUsersOwnStudent()
        {
            Dados();
            var token = LoginTests.Token("mae@ex.pt", "segredo2");

            var (status, body) = Redirect(1, token);

            Assert.Equal(HttpStatusCode.OK, status);
            // The body is a JSON string, hence the leading quote. Sige's trailing slash is dropped
            // before the query.
            Assert.StartsWith("\"" + Sige.TrimEnd('/') + "?token=", body);
            // Resolving the state token gives the session SIGE will read: process 101, profile
            // Mãe, student 1.
            var sessao = JObject.Parse(Program.Send("GET", "/api/sgi9auth/Token/" + EstadoDe(body)).Body);
            Assert.Equal("101", (string)sessao["Processo"]);
            Assert.Equal("Mãe", (string)sessao["Perfil"]);
            Assert.Equal(1, (int)sessao["IDAluno"]);
            // The same guardian token is refused for student 2, who is not among the user's
            // students.
            Assert.Equal(HttpStatusCode.Unauthorized, Redirect(2, token).Status);
        }

        [Fact]
        public void SignIn_AsTheGuardianWithTheStateToken_AsTheStudentWithout_NoMoreAfterLogout()
        {
            Dados();
            var estado = EstadoDe(Redirect(1, LoginTests.Token("mae@ex.pt", "segredo2")).Body);
            // The session JSON is posted to SIGE's SSO/Sessao, and SIGE's Token from the reply is
            // used below.
            var sige = EntraNoSige(Program.Send("GET", "/api/sgi9auth/Token/" + estado).Body);

            // The SIGE token and the state together identify the guardian, with access and the
            // chosen student.
            var auth = JObject.Parse(Program.Send("GET", $"/api/sgi9auth/{sige}/{estado}").Body);

            Assert.Equal("mae@ex.pt", (string)auth["UserName"]);
            Assert.True((bool)auth["IsAcesso"]);
            Assert.Equal("Ana Silva", (string)auth["Aluno"]["Nome"]);
            Assert.NotEmpty((string)auth["token"]);

            Assert.Equal(HttpStatusCode.OK, Program.Send("GET", "/api/sgi9auth/lougout").Status);
            // After logout the same pair no longer resolves, and the route answers with JSON null.
            Assert.Equal(JTokenType.Null, JToken.Parse(Program.Send("GET", $"/api/sgi9auth/{sige}/{estado}").Body).Type);

            // Here no portal-issued state is used ("outro" was never given out), and the session
            // holds only process 101. The sign-in then resolves to the student ana herself,
            // without guardian access.
            var aluno = JObject.Parse(Program.Send("GET", $"/api/sgi9auth/{EntraNoSige("{Processo:'101'}")}/outro").Body);
            Assert.Equal("ana", (string)aluno["UserName"]);
            Assert.Equal(1, (int)aluno["AlunoId"]);
            Assert.False((bool)aluno["IsAcesso"]);
        }
    }
}
