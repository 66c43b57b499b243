/*
 * Drives single sign-on links between the portal and other platforms end to end. Dados seeds the
 * school and registers two platforms with the external service at the EduConnect.Url setting. Http
 * talks to that service directly, as platform Q when a user is given, while Program.Send hits the
 * portal's api/inovarsso routes. A typical flow runs in three steps: Q opens a sync request for
 * its user q-7, the signed-in guardian finalizes it through the portal, and Q can then ask for an
 * auto-login token that the portal's validate route turns into a session. Dados resets the
 * controller's static _nifEscola field by reflection on every call, because tests change the
 * school's NIF between calls within one test.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using ConsultaAlunos.Controllers.InovarSSO;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Newtonsoft.Json.Linq;
using Xunit;
using HttpStatusCode = Nancy.HttpStatusCode;

namespace ConsultaAlunos.Tests
{
    /// <summary>
    /// Links to the other platforms through Edu-Connect (its stand-in): the portal is the platform the proxy's built-in id and
    /// secret name; platform Q (played by the test) has a group for the school's MISI code 123456.
    /// </summary>
    [Collection("database")]
    public class InovarSSOTests
    {
        /// <summary>
        /// Fixed ids, so that the registrations in Dados and the later requests refer to the same
        /// platforms and groups.
        /// </summary>
        private const string Nosso = "00000000-0000-0000-0000-000000000000", GrupoNosso = "33333333-3333-3333-3333-333333333333";
        private const string Q = "11111111-1111-1111-1111-111111111111", GrupoQ = "22222222-2222-2222-2222-222222222222";
        /// <summary>
        /// Trailing slashes are trimmed and one added back, so the relative paths below join with a
        /// single slash.
        /// </summary>
        private static readonly string Api = ConfigurationManager.AppSettings["EduConnect.Url"].TrimEnd('/') + "/";

        /// <summary>LoginTests' students and guardian (Maria Silva, guardian of Ana); the school (NIF given, group code AG123); both platforms registered anew.</summary>
        private static void Dados(string nif = "600081320")
        {
            // Reseeds LoginTests' students first. The rows below then attach guardian record 1 to
            // student 1's enrolment.
            LoginTests.Dados();
            Program.Clear(BdItem.Mensagens, "Escola", "AnoLectivo", "Log", "EncarregadoEducacao");
            // This MISI code appears in both registered groups, which is what ties platform Q to
            // this school.
            SQL.Execute(BdItem.Mensagens, "INSERT INTO Escola (NomeImpressao, Nif, CodigoEscola, CodigoEscolaMISI) VALUES ('Escola Sede', @p0, 'AG123', '123456')", nif);
            SQL.Execute(BdItem.Mensagens, "INSERT INTO AnoLectivo (Ano, AnoLectivo, Activo) VALUES (2024, '2024/2025', true)");
            SQL.Execute(BdItem.Mensagens, "INSERT INTO EncarregadoEducacao (Nome) VALUES ('Maria Silva')");
            // Gives student 1's enrolment the only guardian record inserted above, so the guardian
            // account has a guardian record to link.
            SQL.Execute(BdItem.basico, "UPDATE Matricula SET Fk_EncarregadoEducacao = 1 WHERE Fk_Aluno = 1");
            typeof(InovarSSOController).GetField("_nifEscola", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Registering anew on every call keeps the service's platform list in step with this
            // database. The portal's group is named with the school's code, which the sync request
            // later reports as the source group name.
            Http("POST", "registo/plataforma", null, null, $"{{PlatformId:'{Nosso}',Name:'Consulta',ClientSecret:'CLIENT_SECRET_PLACEHOLDER',Url:'http://portal/ligacao',Groups:[{{GroupId:'{GrupoNosso}',Name:'AG123',SchoolMISICodes:['123456']}}]}}");
            // Q's group also lists code 999, yet the portal's answer is expected to keep only this
            // school's code (see the Aplicacoes test).
            Http("POST", "registo/plataforma", null, null, $"{{PlatformId:'{Q}',Name:'Plataforma Q',ClientSecret:'segredo-q',Url:'http://q/',Groups:[{{GroupId:'{GrupoQ}',Name:'Escola Q',SchoolMISICodes:['123456','999']}}]}}");
        }

        /// <summary>A request to the Edu-Connect stand-in, as platform Q when a user is given.</summary>
        private static string Http(string method, string path, string user, string token, string body = null)
        {
            using (var web = new WebClient { Encoding = Encoding.UTF8 })
            {
                // With a user, the call first gets a client-credentials access token for Q and
                // sends it along with the external user id, so the service acts for Q's user.
                // Without a user the call carries neither header, as the registrations do.
                if (user != null)
                {
                    var acesso = JObject.Parse(web.UploadString(Api + Q + "/oauth2/v1/token", "client_secret=segredo-q&grant_type=client_credentials"));
                    web.Headers["Authorization"] = "Bearer " + acesso["access_token"];
                    web.Headers["X-External-User-Id"] = user;
                }
                web.Headers["Content-Type"] = "application/json";
                // UploadString without a method argument posts, so anything but GET goes out as
                // POST, with an empty body when none is given.
                return method == "GET" ? web.DownloadString(Api + path) : web.UploadString(Api + path, body ?? "");
            }
        }

        /// <summary>
        /// Takes everything after the first 'token=' and strips surrounding quotes, since addresses
        /// come back as JSON strings. With no 'token=' present, IndexOf gives -1 and the slice
        /// starts at index 5.
        /// </summary>
        private static string TokenDe(string endereco) => endereco.Substring(endereco.IndexOf("token=") + 6).Trim('"');

        /// <summary>
        /// Drops the third element of Program.Send's result so callers can deconstruct into status
        /// and body.
        /// </summary>
        private static (HttpStatusCode Status, string Body) Post(string path, string json, string token) { var r = Program.Send("POST", path, json, token); return (r.Status, r.Body); }

        /// <summary>Q asks to link its user q-7 with an account of the portal; the guardian finalizes it through the portal.</summary>
        private static (HttpStatusCode Status, string Body) Sincroniza(string token, out string tokenSync)
        {
            // The service answers the sync request with an address holding the sync token. The
            // portal's finalize route then consumes that token on behalf of whoever owns the given
            // portal token.
            tokenSync = TokenDe(Http("POST", "v1/sync", "q-7", null, $"{{SourceExternalGroupExternalId:'ESC-Q',SourceExternalUserName:'Maria (Q)',TargetPlatformClientId:'{Nosso}',TargetExternalGroupId:'{GrupoNosso}'}}"));
            return Post("/api/inovarsso/sync/finalize", $"{{Token:'{tokenSync}'}}", token);
        }

        [Fact]
        public void Aplicacoes_ListsThePlatformsOfTheGuardiansSchools_EmptyWithSsoOff()
        {
            Dados();
            var token = LoginTests.Token("mae@ex.pt", "segredo2");

            var (status, body, _) = Program.Send("GET", "/api/inovarsso/aplicacoes/0", token: token);

            Assert.Equal(HttpStatusCode.OK, status);
            // HasAccount is false because no sync has linked the guardian yet. Of the group's two
            // codes, only the school's own is kept.
            var conta = JArray.Parse(body).Single(p => (string)p["PlatformName"] == "Plataforma Q")["Accounts"].Single();
            Assert.Equal("Escola Q", (string)conta["TargetExternalGroupName"]);
            Assert.False((bool)conta["HasAccount"]);
            Assert.Equal(new[] { "123456" }, conta["SchoolMISICodes"].Select(c => (string)c));

            // Reseeding with another NIF is expected to turn SSO off, so the same route answers an
            // empty array rather than an error.
            Dados("500000000");
            Assert.Equal("[]", Program.Send("GET", "/api/inovarsso/aplicacoes/0", token: token).Body);
        }

        [Fact]
        public void Redirect_GivesTheSyncAddressWithAToken_GenericErrorWhenEduConnectRefuses()
        {
            Dados();
            var token = LoginTests.Token("mae@ex.pt", "segredo2");

            var (status, body) = Post("/api/inovarsso/redirect", $"{{TargetPlatformClientId:'{Q}',TargetExternalGroupId:'{GrupoQ}',HasAccount:false}}", token);

            Assert.Equal(HttpStatusCode.OK, status);
            // The answer is a JSON string holding Q's URL with the sync flow and a new token.
            Assert.StartsWith("\"http://q/?flow=sync&token=", body);
            // Reading the request back as Q shows that the portal filled in the guardian's name
            // and the group name as the source.
            var pedido = JObject.Parse(Http("GET", "v1/sync/" + TokenDe(body), "q-7", null));
            Assert.Equal("Maria Silva", (string)pedido["SourceExternalUserName"]);
            Assert.Equal("AG123", (string)pedido["SourceExternalGroupExternalName"]);

            (status, body) = Post("/api/inovarsso/redirect", $"{{TargetPlatformClientId:'{Guid.NewGuid()}',TargetExternalGroupId:'{GrupoQ}'}}", token);
            // An unknown platform id makes the request fail. The portal answers a generic message
            // and keeps the detail only in its Log table.
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("\"Não foi possível concluir o pedido.\"", body);
            Assert.Contains("Plataforma de destino inválida", (string)SQL.Scalar(BdItem.Mensagens, "SELECT Descricao FROM Log WHERE Accao = 'SSO redirect' AND Utilizador = 'mae@ex.pt'"));

            Dados("500000000");
            // With SSO off, the route answers NotFound regardless of the body.
            Assert.Equal(HttpStatusCode.NotFound, Post("/api/inovarsso/redirect", "{}", token).Status);
        }

        [Fact]
        public void SyncFinalize_LinksTheGuardianOnce_StudentsAreRefused()
        {
            Dados();

            var (status, body) = Sincroniza(LoginTests.Token("mae@ex.pt", "segredo2"), out var tokenSync);

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("\"ok\"", body);
            // After finalize, the service reports the portal account as linked for Q's user.
            var conta = JArray.Parse(Http("GET", "v1/platform/others?schoolMISICodes=123456", "q-7", null)).Single()["Accounts"].Single();
            Assert.True((bool)conta["HasAccount"]);
            Assert.Equal("EE_1", (string)conta["TargetUserAccountExternalUserId"]);
            // Reusing the same sync token fails, so a sync request can be finalized only once.
            Assert.Equal(HttpStatusCode.BadRequest, Post("/api/inovarsso/sync/finalize", $"{{Token:'{tokenSync}'}}", LoginTests.Token("mae@ex.pt", "segredo2")).Status);

            (status, body) = Sincroniza(LoginTests.Token("ana", "segredo1"), out _);
            // A student token reaches the same route but is refused with Forbidden and the NAO_EE
            // message key.
            Assert.Equal(HttpStatusCode.Forbidden, status);
            Assert.Equal("NAO_EE", (string)JObject.Parse(body)["messageKey"]);
        }

        [Fact]
        public void Validate_AutoLoginTokenSignsInTheGuardian_OnceAndOnlyThatFlow()
        {
            Dados();
            Sincroniza(LoginTests.Token("mae@ex.pt", "segredo2"), out _);
            var conta = JArray.Parse(Http("GET", "v1/platform/others?schoolMISICodes=123456", "q-7", null)).Single()["Accounts"].Single();
            // Q asks the service for an auto-login token for the linked account it has just
            // listed.
            var autoLogin = TokenDe(Http("POST", "v1/auto-login", "q-7", null, $"{{TargetPlatformClientId:'{Nosso}',TargetUserAccountId:'{conta["TargetUserAccountId"]}'}}"));

            // The token is rejected when presented under the sync flow, so the flow named in the
            // body has to match the kind of token.
            Assert.Equal(HttpStatusCode.BadRequest, Post("/api/inovarsso/validate", $"{{Flow:'sync',Token:'{autoLogin}'}}", null).Status);
            var (status, body) = Post("/api/inovarsso/validate", $"{{Flow:'auto-login',Token:'{autoLogin}'}}", null);

            Assert.Equal(HttpStatusCode.OK, status);
            var auth = JObject.Parse(body);
            Assert.Equal("mae@ex.pt", (string)auth["UserName"]);
            Assert.Equal(new[] { 1 }, auth["IdsAlunos"].Select(x => (int)x));
            // The returned token works as a portal token for the guardian.
            Assert.Equal(HttpStatusCode.OK, Program.Send("GET", "/api/inovarsso/aplicacoes/0", token: (string)auth["token"]).Status);
            // The session id in the answer is the newest SessaoAlunos row for the guardian, which
            // shows that validation opens a session.
            Assert.Equal((object)(int)auth["SessionId"], SQL.Scalar(BdItem.Mensagens, "SELECT max(Pk_Sessao) FROM SessaoAlunos WHERE UserName = 'mae@ex.pt'"));
            // A second validation with the same token fails, so auto-login tokens work only once.
            Assert.Equal(HttpStatusCode.BadRequest, Post("/api/inovarsso/validate", $"{{Flow:'auto-login',Token:'{autoLogin}'}}", null).Status);
        }
    }
}
