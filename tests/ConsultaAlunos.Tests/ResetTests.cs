/*
 * Tests the account routes around sign-in: password rules, access requests and resets forwarded to
 * the Alunos app, password changes, sign-out, the failed-login count, the support desk's token
 * sign-in and reCAPTCHA. Json wraps Program.Send, requires HTTP 200 and parses the body, because
 * many of these routes report failure through body fields (OK, StatusCode, Aviso) instead of the
 * status. Tests that need accounts call LoginTests.Dados and then LoginTests.Token. The forwarding
 * and reCAPTCHA tests use no seeded data. Password-change tests sign in again afterwards to prove
 * whether the stored password changed.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using InovarMais.Core;
using InovarMais.Core.Auth;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>
    /// The sign-in routes around loginFU: password changes, sign-out, the suspect-login count, the support desk's token sign-in,
    /// and the requests forwarded to the outside servers' stand-in (the "Alunos" school app and reCAPTCHA's verification).
    /// </summary>
    [Collection("database")]
    public class ResetTests
    {
        /// <summary>
        /// Any status other than OK fails the test here, so callers only inspect the parsed body.
        /// </summary>
        private static JObject Json(string method, string path, string json = null, string token = null)
        {
            var (status, body, _) = Program.Send(method, path, json, token);
            Assert.Equal(HttpStatusCode.OK, status);
            return JObject.Parse(body);
        }

        /// <summary>
        /// loginClientes expects both username and password base64-encoded over UTF-8. The support
        /// token is itself base64, so it ends up encoded twice.
        /// </summary>
        private static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));

        [Fact]
        public void Rules_AreTheAlunosAppsPasswordRules()
        {
            var rules = Json("GET", "/api/login/rules");

            // The minimum of 8 matches the length check that reset enforces further down.
            Assert.Equal(8, (int)rules["MinLength"]);
            Assert.True((bool)rules["RequireDigit"]);
        }

        [Fact]
        public void RequestAcesso_IsForwardedToTheAlunosApp()
        {
            // The answer's Message echoes the forwarded route name and the e-mail, which shows the
            // request reached the Alunos app.
            var answer = Json("POST", "/api/login/requestAcesso", "{\"UserEmail\":\"pai@ex.pt\"}");
            Assert.True((bool)answer["OK"]);
            Assert.Contains("requestAcesso", (string)answer["Message"]);
            Assert.Contains("pai@ex.pt", (string)answer["Message"]);

            // Without an e-mail the HTTP status is still 200, and the 400 appears only inside the
            // body.
            var semEmail = Json("POST", "/api/login/requestAcesso", "{}");
            Assert.False((bool)semEmail["OK"]);
            Assert.Equal(400, (int)semEmail["StatusCode"]);
        }

        [Fact]
        public void Reset_IsForwardedToTheAlunosAppThatKeepsItsRules()
        {
            var answer = Json("POST", "/api/login/reset", "{\"UserEmail\":\"pai@ex.pt\",\"NewPass\":\"novasenha9\"}");
            Assert.True((bool)answer["OK"]);
            Assert.Contains("resetpassword", (string)answer["Message"]);

            // "curta1" contains a digit but has only 6 characters, so it fails the 8-character
            // minimum.
            var curta = Json("POST", "/api/login/reset", "{\"UserEmail\":\"pai@ex.pt\",\"NewPass\":\"curta1\"}");
            Assert.False((bool)curta["OK"]);
            Assert.Contains("8 caracteres", (string)curta["Message"]);
        }

        [Fact]
        public void LoginClientes_TakesOnlyASupportTokenForThisApp()
        {
            LoginTests.Dados();
            // This configured key is the one the support desk shares, and it is used to build the
            // tokens below.
            var chave = ConfigurationManager.AppSettings["InovarToken.Chave"];
            string Post(string password) => new JObject { ["username"] = B64("suporte"), ["password"] = password }.ToString();

            // A token made with an empty key is refused: the key shared with the support desk is set.
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("POST", "/api/loginClientes", Post(B64(InovarToken.Encrypt("tecnico@suporte", "x", AppItem.ConsultaAlunos, "")))).Status);
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("POST", "/api/loginClientes", Post(B64("nao-e-um-token"))).Status);
            // This token is signed with the right key but names AppItem.Alunos, so a valid key
            // alone is not enough: the app must be ConsultaAlunos.
            var outraApp = InovarToken.Encrypt("tecnico@suporte", "x", AppItem.Alunos, chave);
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("POST", "/api/loginClientes", Post(B64(outraApp))).Status);
            // The refused attempts leave a failure record, and its Sessao value is asserted.
            Assert.Equal("Admin - Inovar", SQL.Scalar(BdItem.Mensagens, "SELECT Sessao FROM RegistoFalhaEntradaConsulta"));

            // The support desk's token: AES with the key's SHA-256 as key and its first 16 bytes as IV.
            var hash = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(chave));
            // Aes.Create defaults to CBC with PKCS7 padding. Building the token by hand pins that
            // format without relying on InovarToken.Encrypt.
            var aes = Aes.Create();
            aes.Key = hash;
            aes.IV = hash.Take(16).ToArray();
            // The plaintext is JSON with Login, Password and App, where App is the enum's integer
            // value.
            var plain = Encoding.UTF8.GetBytes("{\"Login\":\"tecnico@suporte\",\"Password\":\"x\",\"App\":" + (int)AppItem.ConsultaAlunos + "}");
            var token = Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
            // The ciphertext is base64 here and is encoded again by Post, matching what the route
            // decodes.
            var auth = Json("POST", "/api/loginClientes", Post(B64(token)));
            // A support sign-in is flagged IsInovar and receives its own JWT in token.
            Assert.True((bool)auth["IsInovar"]);
            Assert.Equal("tecnico@suporte", (string)auth["UserName"]);
            Assert.NotEmpty((string)auth["token"]);
        }

        [Fact]
        public void Passwd_ChecksTheOldPasswordAndTheLengthThenChangesIt()
        {
            LoginTests.Dados();
            var token = LoginTests.Token("ana", "segredo1");

            // A wrong old password is answered with 200 and an Aviso text, not with an error
            // status.
            Assert.Equal("Senha antiga incorreta.", (string)Json("POST", "/api/login/passwd", "{\"OldPasswd\":\"errada\",\"NewPasswd\":\"novasenha1\"}", token)["Aviso"]);
            // "curta" has 5 characters and is refused for length even though the old password is
            // right.
            Assert.Contains("curta", (string)Json("POST", "/api/login/passwd", "{\"OldPasswd\":\"segredo1\",\"NewPasswd\":\"curta\"}", token)["Aviso"]);
            // After both refusals the old password still signs in, so neither refused call changed
            // it.
            Assert.Equal(HttpStatusCode.OK, LoginTests.Login("ana", "segredo1").Status);

            // The answer is not checked here, and the two logins that follow prove the change.
            Json("POST", "/api/login/passwd", "{\"OldPasswd\":\"segredo1\",\"NewPasswd\":\"novasenha1\"}", token);

            Assert.Equal(HttpStatusCode.Unauthorized, LoginTests.Login("ana", "segredo1").Status);
            Assert.Equal(HttpStatusCode.OK, LoginTests.Login("ana", "novasenha1").Status);
        }

        [Fact]
        public void PasswdAcesso_ChangesTheGuardiansPasswordOnlyWithTheOldOne()
        {
            LoginTests.Dados();
            var token = LoginTests.Token("mae@ex.pt", "segredo2");

            var errada = Json("POST", "/api/login/passwdAcesso", "{\"UserEmail\":\"mae@ex.pt\",\"OldPass\":\"errada\",\"NewPass\":\"novasenha2\"}", token);
            Assert.False((bool)errada["OK"]);
            // A wrong old password is reported as 401 inside the body, while Json still requires
            // HTTP 200.
            Assert.Equal((int)HttpStatusCode.Unauthorized, (int)errada["StatusCode"]);

            Assert.True((bool)Json("POST", "/api/login/passwdAcesso", "{\"UserEmail\":\"mae@ex.pt\",\"OldPass\":\"segredo2\",\"NewPass\":\"novasenha2\"}", token)["OK"]);
            Assert.Equal(HttpStatusCode.OK, LoginTests.Login("mae@ex.pt", "novasenha2").Status);
        }

        [Fact]
        public void LogoutMade_LogsAnExitPerStudentAndEndsTheSession()
        {
            LoginTests.Dados();
            var token = LoginTests.Token("mae@ex.pt", "segredo2");
            // Signing in through Token opened exactly one session without an end time.
            Assert.Equal(1L, SQL.Scalar(BdItem.Mensagens, "SELECT count(*) FROM SessaoAlunos WHERE Fim IS NULL"));

            // The path carries the student id (1) and the user name, and the exit is logged per
            // student.
            Assert.Equal("true", Program.Send("GET", "/api/login/logoutMade/1/mae@ex.pt", token: token).Body);

            // The logout row's user and type are read joined by '|' so that both are checked in
            // one comparison.
            Assert.Equal("mae@ex.pt|Mãe (E.E)", SQL.Scalar(BdItem.Mensagens, "SELECT UserName || '|' || Tipo FROM LogAcessoConsulta WHERE Accao = 'Logout' AND Fk_IdentAluno = 1"));
            Assert.Equal(0L, SQL.Scalar(BdItem.Mensagens, "SELECT count(*) FROM SessaoAlunos WHERE Fim IS NULL"));
        }

        [Fact]
        public void RegistFailure_MakesTheUserSuspectAfterThreeFailures()
        {
            LoginTests.Dados();
            bool Burned() => (bool)Json("POST", "/api/login/isUserBurned", "{\"UserEmail\":\"Pai@ex.pt\"}")["result"];

            // Two failures leave the user unflagged. The third, below, flips the result, so the
            // threshold is three.
            for (int i = 0; i < 2; i++) Assert.Equal(HttpStatusCode.OK, Program.Send("POST", "/api/login/registFailure", "{\"UserEmail\":\"pai@ex.pt\"}").Status);
            Assert.False(Burned());

            Program.Send("POST", "/api/login/registFailure", "{\"UserEmail\":\"pai@ex.pt\"}");
            Assert.True(Burned());
        }

        [Fact]
        public void ReCaptcha_GivesTheSiteKeyAndChecksAnAnswerWithTheVerifier()
        {
            // The site key returned is exactly the ReCaptcha.SiteKey app setting.
            Assert.Equal(ConfigurationManager.AppSettings["ReCaptcha.SiteKey"], (string)Json("GET", "/api/login/getReCapKey/")["key"]);

            // A non-empty answer comes back valid and an empty one invalid.
            Assert.True((bool)Json("POST", "/api/login/validReCapKey/", "{\"Key\":\"resposta-do-utilizador\"}")["valid"]);
            Assert.False((bool)Json("POST", "/api/login/validReCapKey/", "{\"Key\":\"\"}")["valid"]);
        }
    }
}
