/*
 * Covers the circular endpoints for a guardian who logs in with LoginTests.Token. The test lists
 * the circulars of student 1, marks one as seen, answers participation and downloads an
 * attachment. The seed mixes audiences and recipients so that the listing shows which circulars
 * reach a guardian. The end expects 401 for another student's circular and file, and 403 once the
 * Escola row's Nif changes.
 */
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>The school's circulars to a guardian (api/circular/...).</summary>
    [Collection("database")]
    public class CircularesTests
    {
        [Fact]
        public void Guardian_ReadsTheCircularsForGuardians_AnswersTheOneThatAsks_AndDownloadsItsFile()
        {
            LoginTests.Dados();
            Program.Clear(BdItem.Mensagens, "Escola", "Circular", "CircularAluno", "CircularAnexo", "CircularLeitura", "Ficheiro");
            SQL.Execute(BdItem.Mensagens, "INSERT INTO Escola (NomeImpressao, Nif) VALUES ('Escola A', '500000000')");
            // PublicoAlvo 3 and 2 are listed for the guardian and 1 is not, while circular 4 goes
            // only to student 2. The listing expects circulars 1 and 2 alone, with the newer Data
            // first.
            SQL.Execute(BdItem.Mensagens, "INSERT INTO Circular (Titulo, Data, PublicoAlvo, PedeParticipacao) VALUES ('Visita', '2025-03-01', 3, true), ('Horários', '2025-01-05', 2, false), ('Clube', '2025-02-01', 1, false), ('Do Rui', '2025-02-01', 3, false)");
            SQL.Execute(BdItem.Mensagens, "INSERT INTO CircularAluno (FK_Circular, FK_Aluno) VALUES (1, 1), (2, 1), (3, 1), (4, 2)");
            SQL.Execute(BdItem.Mensagens, "INSERT INTO Ficheiro (Id, Nome, Conteudo) VALUES ('f1', 'autorizacao.pdf', @p0)", new byte[] { 1, 2, 3 });
            SQL.Execute(BdItem.Mensagens, "INSERT INTO CircularAnexo (FK_Circular, FK_Ficheiro) VALUES (1, 'f1')");
            var token = LoginTests.Token("mae@ex.pt", "segredo2");
            JObject Post(string route, int circular) =>
                JObject.Parse(Program.Send("POST", "/api/circular/" + route, new JObject { ["IDCircular"] = circular, ["IDAluno"] = 1, ["Participa"] = true }.ToString(), token).Body);

            var circulares = JArray.Parse(Program.Send("GET", "/api/circular/1", token: token).Body);
            // Circular 2 has no attachment, so its line ends in a space after the empty join.
            Assert.Equal(new[] { "Visita f1", "Horários " }, circulares.Select(c => $"{c["Titulo"]} {string.Join(",", c["Anexos"].Select(a => (string)a["IdAnexo"]))}"));
            var lida = Post("vista", 2);
            // Vista records the reading and leaves Participa null. Participa on circular 2, which
            // does not ask for an answer, keeps it null, while circular 1 (PedeParticipacao true)
            // stores true.
            Assert.Equal((true, JTokenType.Null), ((bool)lida["Lida"], lida["Participa"].Type));
            Assert.Equal(JTokenType.Null, Post("participa", 2)["Participa"].Type);
            Assert.True((bool)Post("participa", 1)["Participa"]);
            var ficheiro = JObject.Parse(Program.Send("GET", "/api/circular/download/f1", token: token).Body);
            // "AQID" is the base64 of the three seeded bytes 1, 2, 3. An unknown file id gives 404
            // rather than an Aviso.
            Assert.Equal(("autorizacao.pdf", "AQID"), ((string)ficheiro["nomeRpt"], (string)ficheiro["rpt"]));
            Assert.Equal(HttpStatusCode.NotFound, Program.Send("GET", "/api/circular/download/f9", token: token).Status);
            // The file of a circular sent to Rui alone.
            SQL.Execute(BdItem.Mensagens, "UPDATE CircularAnexo SET FK_Circular = 4");
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/circular/download/f1", token: token).Status);

            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("POST", "/api/circular/vista", "{\"IDCircular\":4,\"IDAluno\":2}", token).Status);
            SQL.Execute(BdItem.Mensagens, "UPDATE Escola SET Nif = '599999999'");
            Assert.Equal(HttpStatusCode.Forbidden, Program.Send("GET", "/api/circular/1", token: token).Status);
            // Only two reading rows exist at the end, so the refused vista on circular 4 wrote
            // nothing.
            Assert.Equal(2L, SQL.Scalar(BdItem.Mensagens, "SELECT count(*) FROM CircularLeitura"));
        }
    }
}
