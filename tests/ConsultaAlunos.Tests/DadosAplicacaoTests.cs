/*
 * Tests the login header data and the active school year per teaching type. The JWTs are built
 * directly by TokenAna instead of going through login. Each test seeds its own rows, calls the
 * route and checks the JSON fields, including which fields become null when no class is given.
 */
using System.Collections.Generic;
using System.Linq;
using ConsultaAlunos.Controllers;
using Faturacao.ExternalServices.WebServiceFaturacao;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>The login header data (school, photo, class settings, school year, menus) and the active school year per teaching type.</summary>
    [Collection("database")]
    public class DadosAplicacaoTests
    {
        /// <summary>
        /// A valid access token for student 1, with IdsAlunos holding only that student. The other
        /// test classes reuse it to reach student 1's data and to check that requests for student 2
        /// are refused.
        /// </summary>
        internal static string TokenAna() =>
            JWTCheck.CreateAccessToken(new LoginController.Auth { AlunoId = 1, UserName = "ana", IsValid = true, IdsAlunos = new List<int> { 1 } });

        /// <summary>The active (2024/2025) and a past school year in the database.</summary>
        private static void Anos(BdItem bd)
        {
            Program.Clear(bd, "AnoLectivo");
            // The active year is inserted second, so it is expected to have Id 2, while the past
            // year has Id 1.
            SQL.Execute(bd, "INSERT INTO AnoLectivo (Ano, AnoLectivo, Activo) VALUES (2023, '2023/2024', false), (2024, '2024/2025', true)");
        }

        [Fact]
        public void DadosCabecalho_GathersTheSchoolPhotoYearMenusAndClassSettings()
        {
            LoginTests.Dados();
            Program.Clear(BdItem.Mensagens, "Escola");
            SQL.Execute(BdItem.Mensagens, "INSERT INTO Escola (NomeImpressao, Nif) VALUES ('Escola A', '500000000')");
            Anos(BdItem.Mensagens);
            // The class setting that the header is expected to report as UsaAdendas true.
            SQL.Execute(BdItem.basico, "UPDATE Turma SET DadosExtra = '{\"ConfigSumariosFuturos\":{\"SumariosAdendas\":true}}' WHERE Pk_Turma = 1");
            MenusControllerTests.Views(("3211D075::1", true));
            // Called with the same NIF as the Escola row above; afterwards the header is expected
            // to report TemFaturacao true.
            WsGerais.ConcedeAcessoParaTeste("500000000");
            var token = TokenAna();

            // turmaId and tipoEnsino select the class-dependent fields; the second call, without
            // them, still gives the school name but leaves UsaAdendas, AnoLectivo, ConfAluno and
            // TemFaturacao null.
            var (status, body, _) = Program.Send("GET", "/api/aplicacao/dadosCabecalho?turmaId=1&tipoEnsino=1", token: token);

            Assert.Equal(HttpStatusCode.OK, status);
            var dados = JObject.Parse(body);
            Assert.Equal("Escola A", (string)dados["NomeEscola"]);
            Assert.True((bool)dados["TemCirculares"]);
            Assert.Equal("Bwg=", (string)dados["Avatar"]);
            Assert.True((bool)dados["UsaAdendas"]);
            Assert.Equal(2, (int)dados["AnoLectivo"]["Id"]);
            Assert.Equal("2024/2025", (string)dados["AnoLectivo"]["Descricao"]);
            Assert.Contains(dados["ConfAluno"], v => (string)v["Id"] == "3211D075::1" && (bool)v["Visible"]);
            Assert.True((bool)dados["TemFaturacao"]);

            var semTurma = JObject.Parse(Program.Send("GET", "/api/aplicacao/dadosCabecalho", token: token).Body);
            Assert.Equal("Escola A", (string)semTurma["NomeEscola"]);
            Assert.All(new[] { "UsaAdendas", "AnoLectivo", "ConfAluno", "TemFaturacao" }, k => Assert.Equal(JTokenType.Null, semTurma[k].Type));
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/aplicacao/dadosCabecalho").Status);
        }

        [Fact]
        public void AnoLectivo_IsTheActiveYearOfEachTeachingTypesDatabase()
        {
            Anos(BdItem.Mensagens);
            Anos(BdItem.profissional);
            Anos(BdItem.recorrentes);
            // Makes 2023 the only active year in the professional database, so type 2 gives Id 1
            // while types 1 and 3 give 2024/2025. Type 4 has no seeded year and gives Id 0.
            SQL.Execute(BdItem.profissional, "UPDATE AnoLectivo SET Activo = (Ano = 2023)");
            var token = TokenAna();

            JObject Ano(int tipo) => JObject.Parse(Program.Send("GET", "/api/entidade/anolectivo/" + tipo, token: token).Body);

            Assert.Equal(new JObject { ["Id"] = 2, ["Ano"] = 2024, ["Descricao"] = "2024/2025" }, Ano(1), JToken.EqualityComparer);
            Assert.Equal(new JObject { ["Id"] = 1, ["Ano"] = 2023, ["Descricao"] = "2023/2024" }, Ano(2), JToken.EqualityComparer);
            Assert.Equal("2024/2025", (string)Ano(3)["Descricao"]);
            Assert.Equal(0, (int)Ano(4)["Id"]);
        }
    }
}
