/*
 * Tests the parent-teacher meeting endpoints for the guardian of enrolment 1. Dados seeds two
 * meetings of class 1 with their slots, agenda, notification and existing booking. It also writes
 * the consultation preferences to ModelPersistence and shows the meetings menu through the admin
 * endpoint, and its two flags drive the settings test. Marca books a slot for enrolment 1, and the
 * InternalStatus of its JSON answer tells the outcome.
 */
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>Parent-teacher meetings: listing, slots, booking and cancelling (api/reunioes/...).</summary>
    [Collection("database")]
    public class ReunioesTests
    {
        /// <summary>
        /// Class 1 has meeting 1 (15/01/2025, open, two agenda items) with slot 1 (18:00, for 2) and slot 2 (18:30, for 1, booked by Rui),
        /// meeting 2 (10/10/2024, closed) with slot 3, both slots of meeting 1 open to Ana and Rui and slot 3 to Ana; Ana was notified only
        /// of meeting 2. The portal shows who booked and all of a class's meetings.
        /// </summary>
        private static void Dados(bool divulgar = true, bool soNotificados = false)
        {
            LoginTests.Dados();
            MenusControllerTests.Views();
            // The admin POST relies on the menu views seeded just before. Without Menu(true) the
            // meeting routes answer 401, as the last test shows.
            Menu(true);
            Program.Clear(BdItem.basico, "ReuniaoEncarregadoDeEducacao", "ReuniaoEncEdcOrdemTrabalho", "ReuniaoEncEdcNotificacao", "BlocoReuniaoEncarregadoDeEducacao",
                "BlocoReuniaoEncEdcAluno", "ConfirmacaoBlocoReuniaoEncarregadoDeEducacao");
            // The preferences JSON lists school year 2024 and carries both flags: ReunioesVisivel
            // from divulgar and UsaValidacaoEmail from soNotificados. The config route later
            // reports them as DivulgarEncEdcInscritos and MostrarReunioesParaAlunosNotificados.
            SQL.Execute(BdItem.Mensagens, "UPDATE ModelPersistence SET Valor = @p0 WHERE Chave = 'PREFERENCIASCONSULTA'",
                new JObject { ["AnoLetivosDisponiveis"] = JArray.Parse("[{\"Ano\":2024,\"Tipo\":1}]"), ["ReunioesVisivel"] = divulgar, ["UsaValidacaoEmail"] = soNotificados }.ToString());
            SQL.Execute(BdItem.basico, "INSERT INTO ReuniaoEncarregadoDeEducacao (Fk_Turma, Data, Observacoes, Encerrada) VALUES (1, '2025-01-15 18:00', 'Intercalar', false), (1, '2024-10-10 18:00', 'Início', true)");
            // Agenda items are inserted in order 2, then 1, so the listing has to sort them by
            // Ordem.
            SQL.Execute(BdItem.basico, "INSERT INTO ReuniaoEncEdcOrdemTrabalho (Fk_ReuniaoEncarregadoDeEducacao, Ordem, OrdemTrabalho) VALUES (1, 2, 'Visita de estudo'), (1, 1, 'Avaliação')");
            SQL.Execute(BdItem.basico, "INSERT INTO ReuniaoEncEdcNotificacao (Fk_ReuniaoEncarregadoDeEducacao, Fk_Aluno) VALUES (2, 1)");
            SQL.Execute(BdItem.basico, "INSERT INTO BlocoReuniaoEncarregadoDeEducacao (Fk_ReuniaoEncarregadoDeEducacao, Data, Hora, Lotacao) VALUES (1, '2025-01-15', '18:00', 2), (1, '2025-01-15', '18:30', 1), (2, '2024-10-10', '18:00', 5)");
            // These rows say which students may book each slot. Student 1 may book slots 1, 2 and
            // 3, and student 2 slots 1 and 2.
            SQL.Execute(BdItem.basico, "INSERT INTO BlocoReuniaoEncEdcAluno (Fk_BlocoReuniaoEncarregadoDeEducacao, Fk_Aluno) VALUES (1, 1), (1, 2), (2, 1), (2, 2), (3, 1)");
            // This is student 2's booking of slot 2, which fills that slot's capacity of 1.
            SQL.Execute(BdItem.basico, "INSERT INTO ConfirmacaoBlocoReuniaoEncarregadoDeEducacao (Fk_BlocoReuniaoEncarregadoDeEducacao, Fk_Aluno, DataConfirmacao, HoraConfirmacao) VALUES (2, 2, '2025-01-15', '18:30')");
        }

        /// <summary>The admin shows or hides the meetings menu of regular teaching.</summary>
        private static void Menu(bool visivel) =>
            Program.Send("POST", "/api/admin/conf/menus", new JArray(new JObject { ["Id"] = "8F55793A::1", ["Visible"] = visivel }).ToString(), MenusControllerTests.Admin());

        private static JObject Marca(int momento, string token) =>
            JObject.Parse(Program.Send("POST", "/api/reunioes", new JObject { ["MatriculaId"] = 1, ["MomentoId"] = momento }.ToString(), token).Body);

        [Fact]
        public void Guardian_SeesTheMeetings_BooksASlot_AndCancelsIt()
        {
            Dados();
            var token = DadosAplicacaoTests.TokenAna();

            var reunioes = JArray.Parse(Program.Send("GET", "/api/reunioes/1", token: token).Body);
            // Meetings are listed with the newest first and dates printed as dd/MM/yyyy.
            Assert.Equal(new[] { "15/01/2025", "10/10/2024" }, reunioes.Select(r => (string)r["DataPrettyPrint"]));
            Assert.Equal(new[] { "Avaliação", "Visita de estudo" }, reunioes[0]["OrdemTrabalhos"].Select(x => (string)x));
            var momentos = JArray.Parse(Program.Send("GET", "/api/reunioes/momentos/1/1", token: token).Body);
            // Inscritos counts the bookings against Lotacao: slot 2 is full at 1/1 and slot 1 is
            // empty at 0/2.
            Assert.Equal(new[] { "18:30 1/1", "18:00 0/2" }, momentos.Select(m => $"{m["Hora"]} {m["Inscritos"]}/{m["Lotacao"]}"));

            var marcado = Marca(1, token);
            // InternalStatus 3, Confirmado true and one booking mean the slot was taken. The
            // DELETE below answers status 3 again with the count back to 0.
            Assert.Equal((3, true, 1), ((int)marcado["InternalStatus"], (bool)marcado["Momento"]["Confirmado"], (int)marcado["Momento"]["Inscritos"]));
            var confirmacao = JArray.Parse(Program.Send("GET", "/api/reunioes/confirmacoes/1", token: token).Body).Single();
            Assert.Equal(("Ana Silva", "18:00"), ((string)confirmacao["Aluno"], (string)confirmacao["Hora"]));
            var apagado = JObject.Parse(Program.Send("DELETE", "/api/reunioes/1/1", token: token).Body);
            Assert.Equal((3, false, 0), ((int)apagado["InternalStatus"], (bool)apagado["Momento"]["Confirmado"], (int)apagado["Momento"]["Inscritos"]));
            // Enrolment 2 is another student's.
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/reunioes/2", token: token).Status);
            // Booking Rui's enrolment into a slot open to him.
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("POST", "/api/reunioes", new JObject { ["MatriculaId"] = 2, ["MomentoId"] = 1 }.ToString(), token).Status);
        }

        [Fact]
        public void Booking_IsRefusedInAFullSlot_AClosedMeeting_OrASlotNotOpenToTheStudent()
        {
            Dados();
            var token = DadosAplicacaoTests.TokenAna();
            // Removing student 1 from slot 1's list sets up the third refusal below.
            SQL.Execute(BdItem.basico, "DELETE FROM BlocoReuniaoEncEdcAluno WHERE Fk_BlocoReuniaoEncarregadoDeEducacao = 1 AND Fk_Aluno = 1");

            // Slot 2 is full (status 2), slot 3 belongs to the closed meeting (status 1), and slot
            // 1 answers with the Aviso. The count stays at 1, the seeded booking.
            Assert.Equal(2, (int)Marca(2, token)["InternalStatus"]);
            Assert.Equal(1, (int)Marca(3, token)["InternalStatus"]);
            Assert.Equal("O aluno não se encontra na lista de alunos autorizados para este momento.", (string)Marca(1, token)["Aviso"]);
            Assert.Equal(1L, SQL.Scalar(BdItem.basico, "SELECT count(*) FROM ConfirmacaoBlocoReuniaoEncarregadoDeEducacao"));
        }

        [Fact]
        public void Settings_HideWhoBooked_KeepOnlyNotifiedMeetings_AndAHiddenMenuRefusesAll()
        {
            Dados(divulgar: false, soNotificados: true);
            var token = DadosAplicacaoTests.TokenAna();

            // With divulgar false, the confirmations route for meeting 2 answers an empty JSON
            // array.
            Assert.Equal("[]", Program.Send("GET", "/api/reunioes/confirmacoes/2", token: token).Body);
            // With soNotificados true only meeting 2, the one student 1 was notified of, is
            // listed.
            Assert.Equal("10/10/2024", (string)JArray.Parse(Program.Send("GET", "/api/reunioes/1", token: token).Body).Single()["DataPrettyPrint"]);
            Assert.Equal(new JObject { ["DivulgarEncEdcInscritos"] = false, ["MostrarReunioesParaAlunosNotificados"] = true },
                JObject.Parse(Program.Send("GET", "/api/reunioes/config", token: token).Body), JToken.EqualityComparer);
            // Hiding the menu makes the list route refuse even the user's own enrolment with 401.
            Menu(false);
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/reunioes/1", token: token).Status);
        }
    }
}
