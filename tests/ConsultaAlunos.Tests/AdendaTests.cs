/*
 * Tests of the addendum endpoints as a student sees them. Each test first calls Dados to clear and
 * reseed the summary and addendum tables, then sends requests with Ana's token through
 * Program.Send (or, for a file upload, straight to Program.Engine) and checks the JSON bodies and
 * HTTP statuses. The tables are shared, and the "database" collection makes xUnit run these tests
 * one at a time alongside the other classes in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>Addenda of lesson summaries as a student sees them (api/adenda/...).</summary>
    [Collection("database")]
    public class AdendaTests
    {
        /// <summary>
        /// Ana (student 1, enrolment 1) and Rui (2, enrolment 2) in regular class 1, which uses addenda; Matemática has summaries 1
        /// (10/03/2025, with a file) and 2, Português summary 3. Addenda: 1 homework on summary 1 answerable by 15/03/2025, 2 a work
        /// plan on summary 2, 3 homework on summary 3; 4 is of the vocational summary 1 and is not the class's. Ana has read addendum 2.
        /// </summary>
        private static void Dados(bool usaAdendas = true)
        {
            LoginTests.Dados();
            MenusControllerTests.Views();
            // Clearing the summary and addendum tables in both databases gives every test the same
            // rows and the ids listed above, whatever an earlier test inserted.
            Program.Clear(BdItem.basico, "Disciplina", "Sumario", "SumarioAnexo");
            Program.Clear(BdItem.Mensagens, "SumarioAdenda", "SumarioAdendaConsulta", "SumarioAdendaMensagem", "SumarioAdendaMensagemAnexo");
            // SumariosAdendas in class 1's DadosExtra JSON is the class setting the endpoints
            // read; Dados(false) turns it off, which makes the routes answer 401 (Disciplinas
            // test).
            SQL.Execute(BdItem.basico, "UPDATE Turma SET DadosExtra = @p0 WHERE Pk_Turma = 1", "{\"ConfigSumariosFuturos\":{\"SumariosAdendas\":" + (usaAdendas ? "true" : "false") + "}}");
            SQL.Execute(BdItem.basico, "INSERT INTO Disciplina (Designacao) VALUES ('Matemática'), ('Português')");
            SQL.Execute(BdItem.basico, "INSERT INTO Sumario (Fk_Turma, Fk_Disciplina, Data) VALUES (1, 1, '2025-03-10'), (1, 1, '2025-03-12'), (1, 2, '2025-03-11')");
            SQL.Execute(BdItem.basico, "INSERT INTO SumarioAnexo (Fk_Sumario, Nome, Descricao, Ficheiro) VALUES (1, 'ficha.pdf', 'Ficha 1', @p0)", new byte[] { 1, 2, 3 });
            // The Tipo, ComResolucao and DataLimiteConsulta columns come back as Tipo "Trabalho de
            // casa" or "Plano de trabalho", RecebeResposta and DataConhecimento. The fourth row
            // has Aplicacao 8, so it never shows up among the class's addenda.
            SQL.Execute(BdItem.Mensagens, "INSERT INTO SumarioAdenda (IdSumario, Aplicacao, Tipo, Descricao, ComResolucao, DataLimiteConsulta) VALUES " +
                "(1, 7, 1, 'Exercícios 1 a 5', true, '2025-03-15'), (2, 7, 2, 'Plano da semana', false, '2025-03-20'), (3, 7, 1, 'Ler o conto', false, '2025-03-18'), (1, 8, 1, 'Outra escola', false, '2025-03-18')");
            // Ana's reading of addendum 2 on 13/03 is returned as JaTomouConhecimento with
            // DataJaTomouConhecimento "13/03/2025".
            SQL.Execute(BdItem.Mensagens, "INSERT INTO SumarioAdendaConsulta (IdSumarioAdenda, IdAluno, IdMatricula, Data) VALUES (2, 1, 1, '2025-03-13 10:00')");
        }

        private static string Token => DadosAplicacaoTests.TokenAna();

        [Fact]
        public void Usa_FollowsTheClassSetting()
        {
            Dados();
            Assert.Equal("true", Program.Send("GET", "/api/adenda/usa/1/1", token: Token).Body);
            // Class 3 has no DadosExtra setting, so the answer is false.
            Assert.Equal("false", Program.Send("GET", "/api/adenda/usa/1/3", token: Token).Body);
            Dados(usaAdendas: false);
            Assert.Equal("false", Program.Send("GET", "/api/adenda/usa/1/1", token: Token).Body);
        }

        [Fact]
        public void Disciplinas_CountTheAddendaTheStudentHasntRead()
        {
            Dados();
            // Matemática has addenda 1 and 2 and Ana has read 2, which leaves 1 unread; Português
            // has 3, unread, which also makes 1. The count is put into the name as well as into
            // NumAdendas.
            var disciplinas = JArray.Parse(Program.Send("GET", "/api/adenda/disciplinas/1/1/1", token: Token).Body);

            Assert.Equal(new[] { "Matemática (1)", "Português (1)" }, disciplinas.Select(d => (string)d["Disciplina"]));
            Assert.Equal(new[] { 1, 1 }, disciplinas.Select(d => (int)d["NumAdendas"]));
            // Enrolment 2 is Rui's, and Ana's token may not read it.
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/adenda/disciplinas/2/1/2", token: Token).Status);
            Dados(usaAdendas: false);
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/adenda/disciplinas/1/1/1", token: Token).Status);
        }

        [Fact]
        public void PorVer_IsWhetherAnyAddendumIsUnread()
        {
            Dados();
            Assert.Equal("true", Program.Send("GET", "/api/adenda/porver/1/1/1", token: Token).Body);
            SQL.Execute(BdItem.Mensagens, "INSERT INTO SumarioAdendaConsulta (IdSumarioAdenda, IdAluno, IdMatricula, Data) VALUES (1, 1, 1, now()), (3, 1, 1, now())");
            // With 1 and 3 now read, plus 2 read in Dados, nothing is left unread.
            Assert.Equal("false", Program.Send("GET", "/api/adenda/porver/1/1/1", token: Token).Body);
        }

        [Fact]
        public void Adendas_OfADiscipline_NewestFirst_WithFilesAndReading()
        {
            Dados();
            var adendas = JArray.Parse(Program.Send("GET", "/api/adenda/1/1/1", token: Token).Body);

            // Only discipline 1 is listed: addendum 2 (summary of 12/03) comes before addendum 1
            // (summary of 10/03), and addendum 4 is left out because of its Aplicacao.
            Assert.Equal(new[] { 2, 1 }, adendas.Select(a => (int)a["Id"]));
            var plano = adendas[0];
            Assert.Equal("Plano de trabalho", (string)plano["Tipo"]);
            Assert.Equal("12/03/2025", (string)plano["Data"]);
            Assert.True((bool)plano["JaTomouConhecimento"]);
            Assert.Equal("13/03/2025", (string)plano["DataJaTomouConhecimento"]);
            var trabalho = adendas[1];
            Assert.Equal("Trabalho de casa", (string)trabalho["Tipo"]);
            Assert.Equal("Exercícios 1 a 5", (string)trabalho["Descricao"]);
            Assert.Equal("15/03/2025", (string)trabalho["DataConhecimento"]);
            Assert.True((bool)trabalho["RecebeResposta"]);
            Assert.False((bool)trabalho["JaTomouConhecimento"]);
            Assert.Equal("ficha.pdf", (string)trabalho["Anexos"].Single()["Nome"]);
            Assert.Equal("Ficha 1", (string)trabalho["Anexos"].Single()["Descricao"]);
        }

        [Fact]
        public void Marcar_RecordsTheReadingOnce_AndReadsTheTeachersMessages()
        {
            Dados();
            SQL.Execute(BdItem.Mensagens, "INSERT INTO SumarioAdendaConsulta (IdSumarioAdenda, IdAluno, IdMatricula) VALUES (1, 1, 1)");
            SQL.Execute(BdItem.Mensagens, "INSERT INTO SumarioAdendaMensagem (IdSumarioAdendaConsulta, Texto, Data, DoAluno, Lida) VALUES (2, 'Vê o exercício 3', '2025-03-14 09:00', false, false)");
            Assert.False((bool)JArray.Parse(Program.Send("GET", "/api/adenda/1/1/1", token: Token).Body)[1]["JaTomouConhecimento"]);

            Assert.Equal("true", Program.Send("GET", "/api/adenda/marcar/1/1/1", token: Token).Body);
            var primeira = SQL.Scalar(BdItem.Mensagens, "SELECT Data FROM SumarioAdendaConsulta WHERE IdSumarioAdenda = 1 AND IdAluno = 1");
            Program.Send("GET", "/api/adenda/marcar/1/1/1", token: Token);

            // The second marcar call leaves the first recorded date as it was.
            Assert.Equal(primeira, SQL.Scalar(BdItem.Mensagens, "SELECT Data FROM SumarioAdendaConsulta WHERE IdSumarioAdenda = 1 AND IdAluno = 1"));
            var trabalho = JArray.Parse(Program.Send("GET", "/api/adenda/1/1/1", token: Token).Body)[1];
            Assert.True((bool)trabalho["JaTomouConhecimento"]);
            Assert.Equal("Vê o exercício 3", (string)trabalho["Mensagens"].Single()["Texto"]);
            Assert.True((bool)trabalho["Mensagens"].Single()["DoProfessor"]);
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/adenda/marcar/2/1/2", token: Token).Status);
        }

        [Fact]
        public void Download_GivesTheSummarysFile()
        {
            Dados();
            var ficheiro = JObject.Parse(Program.Send("GET", "/api/adenda/download/1/ficha.pdf/1", token: Token).Body);

            Assert.Equal("ficha.pdf", (string)ficheiro["nomeRpt"]);
            Assert.Equal(new byte[] { 1, 2, 3 }, Convert.FromBase64String((string)ficheiro["rpt"]));
            // An unknown summary still answers with a body, just with no rpt.
            Assert.Null((string)JObject.Parse(Program.Send("GET", "/api/adenda/download/9/x.pdf/1", token: Token).Body)["rpt"]);
            // A file of a summary of Rui's class alone.
            SQL.Execute(BdItem.basico, "UPDATE Matricula SET Fk_Turma = 2 WHERE Pk_Matricula = 2; UPDATE Sumario SET Fk_Turma = 2");
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/adenda/download/1/ficha.pdf/1", token: Token).Status);
        }

        /// <summary>A multipart POST of one file, as the page uploads an answer's files.</summary>
        private static (HttpStatusCode Status, string Body) EnviaFicheiro(string path, string nome, byte[] conteudo)
        {
            // Program.Send is not used here because the multipart body and its Content-Type
            // boundary have to be built by hand.
            const string boundary = "limite123";
            var body = new MemoryStream();
            void Write(string s) { var b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); }
            Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + nome + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            body.Write(conteudo, 0, conteudo.Length);
            Write("\r\n--" + boundary + "--\r\n");
            var headers = new Dictionary<string, IEnumerable<string>>
            {
                ["Content-Type"] = new[] { "multipart/form-data; boundary=" + boundary },
                ["Authorization"] = new[] { "Bearer " + Token },
            };
            // The request goes straight into the engine with the bearer token as a header, and the
            // reply is read from the returned context.
            var ctx = Program.Engine.HandleRequest(new Request("POST", path, null, body.ToArray(), headers, "127.0.0.1"));
            var resposta = new MemoryStream();
            // Nancy's Response.Contents is a delegate that writes the body into the stream it is
            // given.
            ctx.Response.Contents(resposta);
            return (ctx.Response.StatusCode, Encoding.UTF8.GetString(resposta.ToArray()));
        }

        [Fact]
        public void Submete_SavesTheAnswerWithTheFilesSentBefore_AndMensagemDownloadGivesThem()
        {
            Dados();
            Assert.Equal("true", EnviaFicheiro("/api/adenda/anexos?IDAdenda=1&IDAluno=1", "resposta.txt", new byte[] { 9, 9 }).Body);

            // The third element of Send's result is not used.
            var (status, body, _) = Program.Send("POST", "/api/adenda/submete", "{\"IdMatricula\":1,\"IdAluno\":1,\"IdAdenda\":1,\"Texto\":\"Feito\"}", Token);

            Assert.Equal(HttpStatusCode.OK, status);
            var adenda = JObject.Parse(body);
            Assert.True((bool)adenda["JaTomouConhecimento"]);
            var mensagem = adenda["Mensagens"].Single();
            Assert.Equal("Feito", (string)mensagem["Texto"]);
            // The key DoAuno is what the endpoint returns.
            Assert.True((bool)mensagem["DoAuno"]);
            var anexo = mensagem["Anexos"].Single();
            Assert.Equal("resposta.txt", (string)anexo["Nome"]);

            var ficheiro = JObject.Parse(Program.Send("GET", "/api/adenda/mensagem/download/" + (int)anexo["IdAnexo"] + "/resposta.txt", token: Token).Body);
            Assert.Equal(new byte[] { 9, 9 }, Convert.FromBase64String((string)ficheiro["rpt"]));
            SQL.Execute(BdItem.Mensagens, "UPDATE SumarioAdendaConsulta SET IdAluno = 2");
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/adenda/mensagem/download/" + (int)anexo["IdAnexo"] + "/resposta.txt", token: Token).Status);
            // A submission for Rui's enrolment and student id is refused when it carries Ana's
            // token.
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("POST", "/api/adenda/submete", "{\"IdMatricula\":2,\"IdAluno\":2,\"IdAdenda\":1,\"Texto\":\"x\"}", Token).Status);
        }
    }
}
