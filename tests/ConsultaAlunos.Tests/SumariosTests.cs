/*
 * Exercises the lesson summary endpoints end to end: each test seeds the shared agenda data, four
 * summaries and one attachment through Dados, then sends GET requests with Ana's token and checks
 * the JSON or the status. The list tests cover newest-first ordering, paging by whole days, reuse
 * of NextRequest and the class setting that shows future summaries. The attachment test covers the
 * file body, a summary without a file, and refusals when the menu view is hidden or the summary
 * moves to another class.
 */
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>Lesson summaries (api/sumarios/...) of the enrolment's subjects, day by day, and their files.</summary>
    [Collection("database")]
    public class SumariosTests
    {
        /// <summary>AgendaTests.Dados with summaries of class 1: Matemática 20 (last Monday, with a file) and 19 (the Monday before), Português 15 (last Monday), Matemática 21 (in three days).</summary>
        private static void Dados()
        {
            AgendaTests.Dados();
            // Dates come from AgendaTests.Dia relative to today, so the expected order holds on
            // any run day; the last row is dated three days ahead.
            SQL.Execute(BdItem.basico, "INSERT INTO Sumario (Fk_Turma, Fk_Disciplina, Fk_Professor, Data, HoraInicio, HoraTermo, Numero, Texto) VALUES " +
                $"(1, 1, 1, {AgendaTests.Dia(-7)}, '08:30', '09:20', 20, 'Equações'), (1, 1, 1, {AgendaTests.Dia(-14)}, '08:30', '09:20', 19, 'Funções'), " +
                $"(1, 2, 2, {AgendaTests.Dia(-7)}, '10:30', '11:20', 15, 'Leitura'), (1, 1, 1, now()::date + 3, '08:30', '09:20', 21, 'Futuro')");
            // The file is tied to summary key 1 (Matemática 20); its bytes 1, 2, 3 are what the
            // attachment test expects back base64-encoded as "AQID".
            SQL.Execute(BdItem.basico, "INSERT INTO SumarioAnexo (Fk_Sumario, Nome, Descricao, Ficheiro) VALUES (1, 'ficha.pdf', 'Ficha', @p0)", new byte[] { 1, 2, 3 });
        }

        /// <summary>
        /// Only suits responses whose body is a JSON object; refusals are checked through
        /// Program.Send directly.
        /// </summary>
        private static JObject Sumarios(string path) => JObject.Parse(Program.Send("GET", "/api/sumarios/" + path, token: DadosAplicacaoTests.TokenAna()).Body);

        [Fact]
        public void Sumarios_NewestFirst_WholeDaysAPage_WithTheirFiles()
        {
            Dados();
            var pagina = Sumarios("1/1/0/1900-01-01");
            // 15 precedes 20 although both fall on the same day, since its 10:30 start is later;
            // 21 is absent because future summaries are unpublished.
            Assert.Equal(new[] { 15, 20, 19 }, pagina["Sumarios"].Select(x => (int)x["Numero"]));
            var equacoes = pagina["Sumarios"][1];
            Assert.Equal("Maria Sousa", (string)equacoes["Assinaturas"]);
            Assert.Equal("08:30 - 09:20", (string)equacoes["Tempo"]);
            Assert.Equal("api/sumarios/anexos/1/1/1", (string)equacoes["Anexos"].Single()["RequestAnexo"]);
            // An empty NextRequest marks the last page.
            Assert.Equal("", (string)pagina["NextRequest"]);

            // One record a page still takes a whole day, and the next page starts the day before it.
            var primeira = Sumarios($"1/1/0/1900-01-01/{System.DateTime.Today:yyyy-MM-dd}/1");
            // A limit of 1 still yields two records, because last Monday holds both 20 and 15.
            Assert.Equal(2, primeira["Sumarios"].Count());
            var seguinte = (string)primeira["NextRequest"];
            // NextRequest starts with api/sumarios/, which Sumarios adds again, so it is cut
            // first.
            Assert.Equal(new[] { 19 }, Sumarios(seguinte.Substring("api/sumarios/".Length))["Sumarios"].Select(x => (int)x["Numero"]));
            // (DayOfWeek + 6) % 7 counts days since Monday (Monday 0, Sunday 6), so on a Wednesday
            // the date is today minus 2 minus 14.
            Assert.Equal(new[] { 19 }, Sumarios($"1/1/1/{System.DateTime.Today.AddDays(-(((int)System.DateTime.Today.DayOfWeek + 6) % 7) - 14):yyyy-MM-dd}")["Sumarios"].Select(x => (int)x["Numero"]));
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/sumarios/2/1/0/1900-01-01", token: DadosAplicacaoTests.TokenAna()).Status);
        }

        [Fact]
        public void Sumarios_FutureOnesOnlyWhenTheClassPublishesThem()
        {
            Dados();
            Assert.DoesNotContain(21, Sumarios("1/1/1/1900-01-01")["Sumarios"].Select(x => (int)x["Numero"]));
            // The flag sits in the class's DadosExtra JSON; once set, 21 comes first as the
            // newest.
            SQL.Execute(BdItem.basico, "UPDATE Turma SET DadosExtra = '{\"ConfigSumariosFuturos\":{\"PublicarSumariosFuturos\":true}}' WHERE Pk_Turma = 1");
            Assert.Equal(21, (int)Sumarios("1/1/1/1900-01-01")["Sumarios"][0]["Numero"]);
        }

        [Fact]
        public void Anexo_GivesTheFileOfThatSummary()
        {
            Dados();
            var ficheiro = JObject.Parse(Program.Send("GET", "/api/sumarios/anexos/1/1/1", token: DadosAplicacaoTests.TokenAna()).Body);
            Assert.Equal("ficha.pdf", (string)ficheiro["nomeRpt"]);
            Assert.Equal("AQID", (string)ficheiro["rpt"]);
            // Summary 2 has no attachment, so the answer is a warning, not a file.
            var outro = JObject.Parse(Program.Send("GET", "/api/sumarios/anexos/2/1/1", token: DadosAplicacaoTests.TokenAna()).Body);
            Assert.Equal("Não foi possível carregar o ficheiro.", (string)outro["Aviso"]);

            // Refused, as the summaries are, with the menu hidden, and for a summary of Rui's class alone.
            MenusControllerTests.Views(("F8F6FAD7::1", false));
            // The reload is what makes the hidden view take effect before the next request.
            MenuAuthorizer.ReloadViewsConfiguration();
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/sumarios/anexos/1/1/1", token: DadosAplicacaoTests.TokenAna()).Status);
            MenusControllerTests.Views(("F8F6FAD7::1", true));
            // Restoring the view isolates the final refusal to the class change.
            MenuAuthorizer.ReloadViewsConfiguration();
            // Summary 1 now belongs only to class 2 while Ana's enrolment stays elsewhere.
            SQL.Execute(BdItem.basico, "UPDATE Matricula SET Fk_Turma = 2 WHERE Pk_Matricula = 2; UPDATE Sumario SET Fk_Turma = 2");
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/sumarios/anexos/1/1/1", token: DadosAplicacaoTests.TokenAna()).Status);
        }
    }
}
