/*
 * Tests the token check on secure routes, using the CS01 report of enrolment 1 as the probe route.
 * Matricula recreates one class and one enrolment of student 1. Aluno builds claims that list only
 * that student in IdsAlunos. Tokens are signed directly with JsonWebToken for the wrong-key and
 * expired cases, and with JWTCheck.CreateAccessToken for the valid one. The last test checks that
 * an error inside a module is answered with 400 and leaves one new file in the errors folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ConsultaAlunos.Controllers;
using InovarMais.Core;
using InovarMais.Core.Shared;
using JWT;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>The bootstrapper's stateless token check, the students a token may see, and the error pipeline.</summary>
    [Collection("database")]
    public class SecurityTests
    {
        private const string Route = "/api/relatorios/CS01/1/1";

        /// <summary>
        /// IdsAlunos holds only the given student, so Aluno(2) may not see student 1's enrolment.
        /// </summary>
        private static LoginController.Auth Aluno(int alunoId) =>
            new LoginController.Auth { AlunoId = alunoId, UserName = "aluno", IsValid = true, IdsAlunos = new List<int> { alunoId } };

        private static void Matricula()
        {
            // Both tables are reset so that the route's enrolment belongs to student 1 in class
            // 'A'.
            Program.Clear(BdItem.basico, "Turma", "Matricula");
            SQL.Execute(BdItem.basico, "INSERT INTO Turma (Designacao, Fk_Ano, AnoLectivo) VALUES ('A', 8, 2024)");
            SQL.Execute(BdItem.basico, "INSERT INTO Matricula (Fk_Aluno, Fk_Turma, AnoLectivo, DataMatricula) VALUES (1, 1, 2024, now())");
        }

        [Fact]
        public void SecureRoutes_RefuseMissingForeignAndExpiredTokens()
        {
            Matricula();
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", Route).Status);
            // This token is signed with a different key, so signature validation rejects it.
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", Route, token: JsonWebToken.Encode(Aluno(1), "outra chave", JwtHashAlgorithm.HS256)).Status);

            var expirado = Aluno(1);
            // Exp is in Unix seconds, one minute in the past.
            expirado.Exp = (long)(DateTime.UtcNow.AddMinutes(-1) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            // Signed with the real key, this token is refused only because it has expired.
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", Route, token: JsonWebToken.Encode(expirado, JWTCheck.key, JwtHashAlgorithm.HS256)).Status);

            var (status, body, _) = Program.Send("GET", Route, token: JWTCheck.CreateAccessToken(Aluno(1)));
            Assert.Equal(HttpStatusCode.OK, status);
            var report = JObject.Parse(body);
            Assert.Equal("CS01.pdf", (string)report["nomeRpt"]);
            // The decoded report must start with the PDF header bytes.
            Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(Convert.FromBase64String((string)report["rpt"])));
        }

        [Fact]
        public void AnotherStudentsEnrolment_IsRefused()
        {
            Matricula();
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", Route, token: JWTCheck.CreateAccessToken(Aluno(2))).Status);
        }

        [Fact]
        public void AnErrorInAModule_IsAnsweredAndLogged()
        {
            // Emptying Politica makes the privacy route fail inside its module.
            Program.Clear(BdItem.Mensagens, "Politica");
            var errors = Path.Combine(new DefaultRootPathProvider().GetRootPath(), "errors");
            // The folder may not exist yet, so the starting count defaults to 0.
            var before = Directory.Exists(errors) ? Directory.GetFiles(errors).Length : 0;

            var (status, _, _) = Program.Send("GET", "/api/politica/privacidade");

            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal(before + 1, Directory.GetFiles(errors).Length);
        }
    }
}
