/*
 * Lists the documents of student 1 and of class 1 through the documents endpoint and downloads
 * one, after enabling a menu view with MenusControllerTests.Views. The seed adds rows for another
 * student, another class and another Aplicacao value, so the listing has to filter on all three.
 */
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>The documents the school makes available to a student and to the student's class (api/documentos/...).</summary>
    [Collection("database")]
    public class DocumentosTests
    {
        [Fact]
        public void Student_ListsTheirOwnAndTheClasssDocumentsOfTheApp_AndDownloadsOne()
        {
            LoginTests.Dados();
            MenusControllerTests.Views(("3A902E3E::1", true));
            Program.Clear(BdItem.Mensagens, "DocumentoAluno", "DocumentoTurma");
            // Only rows with Aplicacao 10 are expected in the list; the same student's row with 11
            // is left out.
            SQL.Execute(BdItem.Mensagens, "INSERT INTO DocumentoAluno (Fk_Aluno, Aplicacao, Nome, Data, Ficheiro) VALUES " +
                "(1, 10, 'certificado.pdf', '2025-02-01', @p0), (2, 10, 'rui.pdf', '2025-02-03', @p0), (1, 11, 'secundario.pdf', '2025-02-03', @p0)", new byte[] { 1, 2, 3 });
            SQL.Execute(BdItem.Mensagens, "INSERT INTO DocumentoTurma (Fk_Turma, Aplicacao, Nome, Data, Ficheiro) VALUES (1, 10, 'regulamento.pdf', '2025-01-10', @p0), (2, 10, 'outra.pdf', '2025-03-10', @p0)", new byte[] { 4 });
            var token = DadosAplicacaoTests.TokenAna();

            var docs = JArray.Parse(Program.Send("GET", "/api/documentos/1/1/1", token: token).Body);
            // Student and class documents are numbered separately, so both are Id 1 and DocTurma
            // tells which table each row comes from.
            Assert.Equal(new[] { "1 False certificado.pdf", "1 True regulamento.pdf" }, docs.Select(d => $"{d["Id"]} {d["DocTurma"]} {d["Nome"]}"));
            var doc = JObject.Parse(Program.Send("POST", "/api/documentos/download/", "{\"Id\":1,\"DocTurma\":true}", token).Body);
            // "BA==" is the base64 of the single byte 4. Id 9 matches no document, and the answer
            // is the Aviso text instead of a file.
            Assert.Equal(("regulamento.pdf", "BA=="), ((string)doc["nomeRpt"], (string)doc["rpt"]));
            Assert.Equal("Não existem registos para imprimir.", (string)JObject.Parse(Program.Send("POST", "/api/documentos/download/", "{\"Id\":9}", token).Body)["Aviso"]);
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/documentos/2/1/1", token: token).Status);
            // Student document 2 belongs to another student and is refused with 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("POST", "/api/documentos/download/", "{\"Id\":2,\"DocTurma\":false}", token).Status);
        }
    }
}
