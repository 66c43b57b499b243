/*
 * Exercises the notices and key-dates routes, whose first path number selects the enrolment:
 * changing it to 2 is refused for the student-1 token. The tests seed through other classes' Dados
 * helpers and then reshape tables directly with SQL, so they depend on that shared seed. They sit
 * in the database collection, which xUnit runs serially, so no other test interleaves with these
 * database changes. The dates test walks three calendar sources in turn: term dates in the class
 * JSON, semester periods once the school uses semesters, and the recurrent database's school-year
 * row.
 */
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>The notices (api/infos/avisos/...) and the coming dates (api/infos/datas/...) of an enrolment.</summary>
    [Collection("database")]
    public class InfosTests
    {
        /// <summary>
        /// Parses the body as a JToken so the same helper serves both object and array answers.
        /// Without a token it signs in as student 1 through DadosAplicacaoTests.TokenAna.
        /// </summary>
        private static JToken Get(string path, string token = null) => JToken.Parse(Program.Send("GET", path, token: token ?? DadosAplicacaoTests.TokenAna()).Body);

        [Fact]
        public void Avisos_TheBehaviourRecordsOfTheLastWeek()
        {
            ComportamentoTests.Dados();
            var avisos = (JArray)Get("/api/infos/avisos/1/1");
            // Two behaviour records seeded by ComportamentoTests.Dados fall in the window, and
            // each becomes a notice with the same fixed description.
            Assert.Equal(2, avisos.Count);
            Assert.All(avisos, a => Assert.Equal("Novo registo de comportamento", (string)a["Descricao"]));
            // Enrolment 2 belongs to the other student, so the student-1 token is refused.
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/infos/avisos/2/1", token: DadosAplicacaoTests.TokenAna()).Status);
        }

        [Fact]
        public void Datas_TheTermsAndTheStudentsOpenMeetingSlots_OrTheSemesters_OrTheRecurrentYear()
        {
            AgendaTests.Dados();
            // The meeting tables are emptied so that only the rows inserted below can show up
            // among the dates.
            Program.Clear(BdItem.basico, "ReuniaoEncarregadoDeEducacao", "BlocoReuniaoEncarregadoDeEducacao", "BlocoReuniaoEncEdcAluno", "ConfirmacaoBlocoReuniaoEncarregadoDeEducacao");
            // Term start and end dates in the class's extra JSON give the three-term calendar, and
            // each term yields a start entry and an end entry.
            SQL.Execute(BdItem.basico, "UPDATE Turma SET DadosExtra = @p0 WHERE Pk_Turma = 1", "{\"ConfigTurmaAvaliacao\":{\"Inicio1P\":\"2024-09-16\",\"Fim1P\":\"2024-12-17\"," +
                "\"Inicio2P\":\"2025-01-06\",\"Fim2P\":\"2025-04-04\",\"Inicio3P\":\"2025-04-22\",\"Fim3P\":\"2025-06-20\"}}");
            // Of the two meetings only the open one is expected. The closed one, also booked for
            // student 1 through block 2, must not appear.
            SQL.Execute(BdItem.basico, "INSERT INTO ReuniaoEncarregadoDeEducacao (Fk_Turma, Data, Observacoes, Encerrada) VALUES (1, now(), 'Reunião de avaliação do período', false), (1, now(), 'Encerrada', true)");
            SQL.Execute(BdItem.basico, "INSERT INTO BlocoReuniaoEncarregadoDeEducacao (Fk_ReuniaoEncarregadoDeEducacao, Data, Hora, Lotacao) VALUES (1, now()::date + 5, '18:00', 9), (2, now()::date + 5, '18:00', 9)");
            SQL.Execute(BdItem.basico, "INSERT INTO BlocoReuniaoEncEdcAluno (Fk_BlocoReuniaoEncarregadoDeEducacao, Fk_Aluno) VALUES (1, 1), (2, 1)");
            var datas = Get("/api/infos/datas/1/1");
            // Seven entries: three terms with a start and an end each (six), plus the one open
            // meeting.
            Assert.Equal(7, datas.Count());
            Assert.Equal(new[] { "Início 1º período", "Fim 1º período" }, datas.Take(2).Select(x => (string)x["Descricao"]));
            // The expected description keeps only the start of the meeting's notes after the
            // prefix, so the route is expected to shorten the notes.
            Assert.Equal("Reunião: Reunião de avaliação", (string)datas.Single(x => (string)x["GroupId"] == "reunioes")["Descricao"]);
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/infos/datas/2/1", token: DadosAplicacaoTests.TokenAna()).Status);

            // A school row with semesters switches the calendar source to the
            // ConfigMomentosAvTurma periods in the class's extra JSON.
            Program.Clear(BdItem.Mensagens, "Escola");
            SQL.Execute(BdItem.Mensagens, "INSERT INTO Escola (NomeImpressao, UsaSemestres, AnoInicialSemestres) VALUES ('Escola A', true, 2024)");
            // Only the dated period yields entries. The interim period marked Intercalar has no
            // dates and is expected to add nothing, leaving start, end and the meeting.
            SQL.Execute(BdItem.basico, "UPDATE Turma SET DadosExtra = @p0 WHERE Pk_Turma = 1", "{\"ConfigMomentosAvTurma\":{\"IdOrganizacao\":1,\"Periodos\":[" +
                "{\"Id\":1,\"Designacao\":\"1.º semestre\",\"Inicio\":\"2024-09-16\",\"Fim\":\"2025-01-31\"},{\"Id\":2,\"Designacao\":\"Intercalar\",\"Intercalar\":true}]}}");
            Assert.Equal(new[] { "Início 1.º semestre", "Fim 1.º semestre", "Reunião: Reunião de avaliação" }, Get("/api/infos/datas/1/1").Select(x => (string)x["Descricao"]));
            // The school row is removed again so later tests don't see semesters.
            Program.Clear(BdItem.Mensagens, "Escola");

            // The same route, with 3 as its last segment, now reads from the recurrent database,
            // whose school-year table holds the dates directly.
            Program.Clear(BdItem.recorrentes, "Turma", "Matricula", "AnoLectivo");
            SQL.Execute(BdItem.recorrentes, "INSERT INTO Turma (Designacao, Fk_Ano, AnoLectivo) VALUES ('EFA', 12, 2024)");
            SQL.Execute(BdItem.recorrentes, "INSERT INTO Matricula (Fk_Aluno, Fk_Turma, AnoLectivo, DataMatricula) VALUES (1, 1, 2024, now())");
            SQL.Execute(BdItem.recorrentes, "INSERT INTO AnoLectivo (Ano, P1DataInicio, P1DataFim, P3DataFim) VALUES (2024, '2024-09-23', '2024-12-20', '2025-06-30')");
            var recorrente = Get("/api/infos/datas/1/3");
            // Dates come back as day/month/year in DataPrettyPrint.
            Assert.Equal("23/09/2024", (string)recorrente.First(x => (string)x["Descricao"] == "Início 1º período")["DataPrettyPrint"]);
            // The expected last entry is the P3DataFim value, the latest date seeded.
            Assert.Equal("30/06/2025", (string)recorrente.Last()["DataPrettyPrint"]);
        }
    }
}
