/*
 * Checks the routes that answer without a login, plus the admin checks on the highlights routes,
 * by sending requests through Program.Send and reading the JSON or text that comes back. Before
 * reading, each test seeds the rows it needs, mostly through the Escola helper, which leaves one
 * school with one postal code. The highlights tests write or delete destaques.json under
 * App_Data/Storage instead of using the database. The database collection keeps xUnit from running
 * these tests in parallel with the other classes in that collection, which truncate and refill the
 * same tables.
 */
using System;
using System.IO;
using ConsultaAlunos.Controllers;
using System.Linq;
using Faturacao.ExternalServices.WebServiceFaturacao;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>The routes anyone may call, answered from the data put in the databases.</summary>
    [Collection("database")]
    public class PublicRoutesTests
    {
        private static void Escola(string nif)
        {
            Program.Clear(BdItem.Mensagens, "Escola", "Politica");
            Program.Clear(BdItem.misi, "T_Codigos_Postais");
            SQL.Execute(BdItem.misi, "INSERT INTO T_Codigos_Postais (Codigo, CP3, Localidade) VALUES ('4700', '123', 'Braga')");
            SQL.Execute(BdItem.Mensagens, "INSERT INTO Escola (NomeImpressao, Morada, Telefone, Telemovel, Email, Nif, Fk_CodigoPostal) VALUES ('Escola A', 'Rua A', '253000000', '910000000', 'a@escola.pt', @p0, 1)", nif);
        }

        [Fact]
        public void TiposEnsino_ListsTheThreeTypesWithTheirAvailability()
        {
            var (status, body, _) = Program.Send("GET", "/api/aluno/conf/menus/tipoEnsino");

            Assert.Equal(HttpStatusCode.OK, status);
            var tipos = JArray.Parse(body);
            Assert.Equal(new[] { 1, 2, 3 }, tipos.Select(t => (int)t["TipoEnsino"]));
            Assert.All(tipos, t => Assert.True((bool)t["Disponivel"]));
        }

        [Fact]
        public void Destaques_NewestFirst_AndChangesNeedAnAdmin()
        {
            // Highlights are read from a file rather than the database, so the test writes
            // destaques.json straight into the root path's App_Data/Storage folder.
            var storage = Path.Combine(new DefaultRootPathProvider().GetRootPath(), "App_Data", "Storage");
            Directory.CreateDirectory(storage);
            File.WriteAllText(Path.Combine(storage, "destaques.json"),
                "[{\"Id\":\"a\",\"Data\":\"01/02/2024\",\"Titulo\":\"Antigo\"},{\"Id\":\"b\",\"Data\":\"15/03/2025\",\"Titulo\":\"Novo\"},{\"Id\":\"c\",\"Data\":\"\",\"Titulo\":\"Sem data\"}]");

            var (status, body, _) = Program.Send("GET", "/api/admin/conf/destaques");

            Assert.Equal(HttpStatusCode.OK, status);
            // Newest first by the dd/MM/yyyy date: 15/03/2025 comes before 01/02/2024, and the
            // entry with an empty date goes last.
            Assert.Equal(new[] { "Novo", "Antigo", "Sem data" }, JArray.Parse(body).Select(d => (string)d["Titulo"]));
            // Without a token each change route answers 401, while the GET above needed none.
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("POST", "/api/admin/conf/destaque", "{\"Titulo\":\"X\"}").Status);
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("POST", "/api/admin/conf/destaques/posicoes", "[]").Status);
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("DELETE", "/api/admin/conf/destaques/8d1f2a8e-5b7c-4f7e-9a55-2f0b7c1d9e11").Status);
        }

        [Fact]
        public void Destaques_AnAdminAddsReordersAndDeletes()
        {
            // Starting with no file makes the saved highlight the only one; File.Delete does not
            // throw when the file is missing.
            File.Delete(Path.Combine(new DefaultRootPathProvider().GetRootPath(), "App_Data", "Storage", "destaques.json"));
            // An admin token is minted directly, with IsAdmin and the Administrador claim, without
            // going through the login route.
            var admin = JWTCheck.CreateAccessToken(new LoginController.Auth
            {
                UserName = "admin", IsAdmin = true, IsValid = true, Claims = new[] { "Administrador" }
            });

            // An empty title is refused with a warning in the JSON body, not with an error status.
            var semTitulo = JObject.Parse(Program.Send("POST", "/api/admin/conf/destaque", "{\"Titulo\":\"\"}", admin).Body);
            Assert.Equal("Tem que indicar o título do destaque.", (string)semTitulo["Aviso"]);
            var gravado = JObject.Parse(Program.Send("POST", "/api/admin/conf/destaque", "{\"Titulo\":\"Festa\",\"Data\":\"10/05/2025\"}", admin).Body);
            // The save returns the whole list under Destaques; with a single entry, index 0 is the
            // new one, and its Id is a GUID.
            var id = (string)gravado["Destaques"][0]["Id"];
            Assert.True(Guid.TryParse(id, out _));

            // Posicao is sent as a string, and the route answers with the plain text true.
            Assert.Equal("true", Program.Send("POST", "/api/admin/conf/destaques/posicoes", "[{\"Id\":\"" + id + "\",\"Posicao\":\"2\"}]", admin).Body);
            Assert.Equal("2", (string)JArray.Parse(Program.Send("GET", "/api/admin/conf/destaques").Body)[0]["Posicao"]);

            var aluno = JWTCheck.CreateAccessToken(new LoginController.Auth { UserName = "aluno", IsValid = true });
            // A valid token without IsAdmin still gets 401 on delete.
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("DELETE", "/api/admin/conf/destaques/" + id, token: aluno).Status);
            Program.Send("DELETE", "/api/admin/conf/destaques/" + id, token: admin);
            // After the admin's delete, the list is an empty JSON array.
            Assert.Equal("[]", Program.Send("GET", "/api/admin/conf/destaques").Body);
        }

        [Fact]
        public void VersaoApp_ComesFromTheSchoolStored()
        {
            Escola("600063500");
            SQL.Execute(BdItem.Mensagens, "INSERT INTO Politica (Tipo, DocumentoHTML, DisponivelConsulta) VALUES (1, '<p>x</p>', true)");

            var (status, body, _) = Program.Send("GET", "/api/versaoapp");

            Assert.Equal(HttpStatusCode.OK, status);
            var info = JObject.Parse(body);
            // The address is joined on one line as Morada, then Codigo-CP3, then Localidade,
            // giving Rua A 4700-123 Braga.
            Assert.Equal("Rua A 4700-123 Braga", (string)info["moradaEscola"]);
            Assert.Equal("253000000", (string)info["telefoneEscola"]);
            Assert.Equal(7, (int)info["HoraInicioHorario"]);
            Assert.True((bool)info["IgnoraValidacaoNIF"]);
            Assert.True((bool)info["MostraPoliticas"]);
            Assert.Equal("v2015.62", (string)info["i9Versao"]);
        }

        [Fact]
        public void Escola_ComesFromTheIdentDatabase_WithItsLogo()
        {
            Escola("600063500");
            Program.Clear(BdItem.imagens, "LogotiposRelatoriosEnsinoBasico");
            SQL.Execute(BdItem.imagens, "INSERT INTO LogotiposRelatoriosEnsinoBasico (Fk_Escola, LogotipoEscola) VALUES (1, @p0)", new byte[] { 1, 2, 3 });

            var escola = JObject.Parse(Program.Send("GET", "/api/entidade/escola").Body);
            Assert.Equal("Escola A", (string)escola["Nome"]);
            // This route splits the same address over two lines and spaces the dash: Rua A, a
            // newline, then 4700 - 123 Braga.
            Assert.Equal("Rua A" + System.Environment.NewLine + "4700 - 123 Braga", (string)escola["Morada"]);
            // Only the escolaComlogotipo route fills Request_Logo; the stored bytes 1, 2, 3 encode
            // in base64 as AQID.
            Assert.Equal("", (string)escola["Request_Logo"]);
            Assert.Equal("data:image/png;base64,AQID", (string)JObject.Parse(Program.Send("GET", "/api/entidade/escolaComlogotipo").Body)["Request_Logo"]);
            // The name comes back as a JSON string, quotes included.
            Assert.Equal("\"Escola A\"", Program.Send("GET", "/api/entidade/escola/nome").Body);
        }

        [Fact]
        public void PodeCriarAcesso_FollowsThePortalSettings()
        {
            Program.Clear(BdItem.Mensagens, "ModelPersistence");
            // With ModelPersistence empty there is no portal setting, and the answer is false.
            Assert.Equal("false", Program.Send("GET", "/api/podeCriarAcesso/").Body);

            // Self-service access follows AutoServicoAcesso inside the CONFIGINOVARALUNOS value.
            SQL.Execute(BdItem.Mensagens, "INSERT INTO ModelPersistence (Chave, Valor) VALUES ('CONFIGINOVARALUNOS', '{\"AutoServicoAcesso\":true}')");
            Assert.Equal("true", Program.Send("GET", "/api/podeCriarAcesso/").Body);
        }

        [Fact]
        public void TemFaturacao_AsksTheBillingServiceForTheSchoolsNif()
        {
            Escola("509999990");
            // Until ConcedeAcessoParaTeste grants this nif access in the billing service, the
            // answer is false.
            Assert.Equal("false", Program.Send("GET", "/api/temFaturacao/").Body);

            WsGerais.ConcedeAcessoParaTeste("509999990");
            Assert.Equal("true", Program.Send("GET", "/api/temFaturacao/").Body);
            // temCirculares is false with this school, and true at the end of the policies test,
            // whose school has nif 500000000.
            Assert.Equal("false", Program.Send("GET", "/api/temCirculares/").Body);
        }

        [Fact]
        public void Politicas_RenderTheStoredDocumentOrRedirectToASafeLink()
        {
            Escola("500000000");
            // Policy type 1 holds its document as HTML, while type 2 points to an external link
            // instead.
            SQL.Execute(BdItem.Mensagens, "INSERT INTO Politica (Tipo, DocumentoHTML, DisponivelConsulta) VALUES (1, '<p>Os seus dados</p>', true)");
            SQL.Execute(BdItem.Mensagens, "INSERT INTO Politica (Tipo, LinkExterno, URLExterno) VALUES (2, true, 'https://escola.example/termos')");

            var privacidade = Program.Send("GET", "/api/politica/privacidade");
            Assert.Equal(HttpStatusCode.OK, privacidade.Status);
            Assert.Contains("<h1>Politica de privacidade</h1>", privacidade.Body);
            Assert.Contains("<p>Os seus dados</p>", privacidade.Body);

            var utilizacao = Program.Send("GET", "/api/politica/utilizacao");
            // An external link is answered with a redirect whose Location header is the stored
            // URL.
            Assert.Equal("https://escola.example/termos", utilizacao.Response.Headers["Location"]);

            SQL.Execute(BdItem.Mensagens, "UPDATE Politica SET URLExterno = 'javascript:alert(1)' WHERE Tipo = 2");
            // Once the stored URL is a javascript: URL, the route answers 400 instead of
            // redirecting to it.
            Assert.Equal(HttpStatusCode.BadRequest, Program.Send("GET", "/api/politica/utilizacao").Status);
            Assert.Equal("true", Program.Send("GET", "/api/temCirculares/").Body);
        }
    }
}
