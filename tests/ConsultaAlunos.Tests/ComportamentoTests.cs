/*
 * Checks the behaviour listing. Dados adds records for Ana and Rui to the agenda seed, and the
 * tests read them as Ana, both unpaged and paged by day, for regular and vocational enrolments.
 * For the regular class the legend is built from the class's behaviour grades; for the vocational
 * class it is a fixed scale text.
 */
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>Behaviour records (api/comportamento/...).</summary>
    [Collection("database")]
    public class ComportamentoTests
    {
        /// <summary>AgendaTests.Dados with Ana's records: two of 3 days ago (grades 2 and 5), one of 30 days ago; and one of Rui's.</summary>
        internal static void Dados()
        {
            AgendaTests.Dados();
            // Grade 3 on Atraso is not among class 1's grades. Rui's record is on enrolment 2 and
            // never shows in Ana's pages.
            SQL.Execute(BdItem.basico, "INSERT INTO Comportamento (Fk_Matricula, Fk_Disciplina, Fk_Professor, Data, HoraInicio, HoraTermo, Grau, Descricao) VALUES " +
                "(1, 1, 1, now()::date - 3, '08:30', '09:20', 2, 'Conversa'), (1, 2, 2, now()::date - 3, '10:30', '11:20', 5, 'Participação'), " +
                "(1, 1, 1, now()::date - 30, '08:30', '09:20', 3, 'Atraso'), (2, 1, 1, now()::date - 1, '08:30', '09:20', 1, 'Do Rui')");
        }

        private static JToken Get(string path) => JToken.Parse(Program.Send("GET", path, token: DadosAplicacaoTests.TokenAna()).Body);

        [Fact]
        public void Comportamento_NewestDaysFirst_PagedByDay_WithTheClassGrades()
        {
            Dados();
            var pagina = Get("/api/comportamento/1/1");
            // Newest day first; within the day 3 days ago, the 10:30 record comes before the 08:30
            // one.
            Assert.Equal(new[] { "Participação", "Conversa", "Atraso" }, pagina["Comportamentos"].Select(x => (string)x["Descricao"]));
            Assert.Equal("J. Lima", (string)pagina["Comportamentos"][0]["Professor"]);
            Assert.Equal("10:30 - 11:20", (string)pagina["Comportamentos"][0]["Tempo"]);
            // The legend lists only active grades, so grade 6 is left out. An empty NextRequest
            // means there are no more pages.
            Assert.Equal("2 - Perturba  - Negativo, 5 - Exemplar  - Positivo", (string)pagina["Legenda"]);
            Assert.Equal("", (string)pagina["NextRequest"]);

            // Paged form, starting today with 1 day of records. Going back, the first day with
            // records is today minus 3, whose two records come back. The next request starts the
            // day before, today minus 4.
            var primeira = Get($"/api/comportamento/1/1/{System.DateTime.Today:yyyy-MM-dd}/1");
            Assert.Equal(2, primeira["Comportamentos"].Count());
            Assert.Equal($"api/comportamento/1/1/{System.DateTime.Today.AddDays(-4):yyyy-MM-dd}/1", (string)primeira["NextRequest"]);
            // Following that path returns only the record from 30 days ago.
            Assert.Equal("Atraso", (string)Get("/" + (string)primeira["NextRequest"])["Comportamentos"].Single()["Descricao"]);
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/comportamento/2/1", token: DadosAplicacaoTests.TokenAna()).Status);
        }

        [Fact]
        public void Comportamento_OfAVocationalStudent_HasTheDefaultScale()
        {
            Dados();
            Program.Clear(BdItem.profissional, "Turma", "Matricula", "Disciplina", "Comportamento");
            SQL.Execute(BdItem.profissional, "INSERT INTO Turma (Designacao, Fk_Ano, AnoLectivo) VALUES ('TIS', 10, 2024)");
            SQL.Execute(BdItem.profissional, "INSERT INTO Matricula (Fk_Aluno, Fk_Turma, AnoLectivo, DataMatricula) VALUES (1, 1, 2024, now())");
            // The vocational record has no subject (0) and no times, yet must still be listed.
            SQL.Execute(BdItem.profissional, "INSERT INTO Comportamento (Fk_Matricula, Fk_Disciplina, Fk_Professor, Data, Grau, Descricao) VALUES (1, 0, 2, now()::date - 1, 4, 'Bom trabalho')");
            var pagina = Get("/api/comportamento/1/2");
            Assert.Equal("Bom trabalho", (string)pagina["Comportamentos"].Single()["Descricao"]);
            Assert.Equal("Para classificar o grau de comportamento, é usada uma escala de 1 a 6.", (string)pagina["Legenda"]);
        }
    }
}
