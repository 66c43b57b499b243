/*
 * Exercises a guardian's appointment endpoints end to end through Program.Send, with the token
 * from DadosAplicacaoTests.TokenAna. Each test first calls Dados, which seeds the director's
 * hours, the class flag that lets guardians ask, and one appointment already scheduled. The tests
 * then list the hours, make a request, cancel it, print and mail the QR code, and check that
 * another student's enrolment or appointment gets 401. The assertions use the seeded ids and
 * literal texts, so they only hold on the rows Dados writes. The "database" collection keeps xUnit
 * from running these tests in parallel with the other classes of that collection, which share the
 * same database.
 */
using System;
using System.IO;
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using QRCoder;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>A guardian's appointments with the class director (api/atendimento/...).</summary>
    [Collection("database")]
    public class AtendimentoTests
    {
        /// <summary>
        /// Class 1's director is Marta Dias (teacher 1), who keeps Tuesday and Thursday hours and lets guardians ask; appointment 1 is
        /// Ana's, scheduled in a week by the school.
        /// </summary>
        internal static void Dados(bool eePodeSolicitar = true)
        {
            // Starts from the login and menu seeding of the other test classes, then adds this
            // area's rows on top.
            LoginTests.Dados();
            MenusControllerTests.Views();
            // The tables filled below go through Program.Clear first, and later assertions count
            // on the inserts numbering from 1: teacher 1 for the director and appointment 1 for
            // the scheduled one.
            Program.Clear(BdItem.Mensagens, "Professor", "AtendimentoDT");
            Program.Clear(BdItem.basico, "HorarioAtendimento");
            SQL.Execute(BdItem.Mensagens, "INSERT INTO Professor (Nome) VALUES ('Marta Dias')");
            // Every class gets director 1 and a DadosExtra JSON whose EEPodeSolicitarReuniaoComDT
            // flag follows the parameter. The Pedir test reseeds with false and expects a request
            // to be refused with 401.
            SQL.Execute(BdItem.basico, "UPDATE Turma SET Fk_DirectorTurma = 1, DadosExtra = @p0", "{\"ConfigTurmaSMS\":{\"EEPodeSolicitarReuniaoComDT\":" + (eePodeSolicitar ? "true" : "false") + "}}");
            // Teacher 2's Monday row belongs to someone else's hours and must not be listed.
            // DiaSemana 2 and 4 come back as Terça-feira and Quinta-feira, with Tuesday first even
            // though Thursday is inserted first.
            SQL.Execute(BdItem.basico, "INSERT INTO HorarioAtendimento (Fk_Professor, DiaSemana, HoraInicio, HoraFim, Local) VALUES (1, 4, '15:00', '16:00', 'Sala 12'), (1, 2, '10:00', '11:00', 'Sala 12'), (2, 1, '09:00', '10:00', 'Sala 3')");
            // Estado 2 marks this appointment as scheduled. The QR test depends on that state and
            // on the date being current_date + 7.
            SQL.Execute(BdItem.Mensagens, "INSERT INTO AtendimentoDT (TipoEnsino, Fk_Matricula, Fk_Aluno, Fk_Turma, Fk_Professor, Data, Hora, Local, Estado) VALUES (1, 1, 1, 1, 1, current_date + 7, '10:00', 'Sala 12', 2)");
        }

        /// <summary>
        /// Builds the request body, where only the enrolment and the day vary. "Terça-feira 10:00"
        /// matches the Tuesday hours seeded in Dados, and the day is sent as yyyy-MM-dd.
        /// </summary>
        private static string Pedido(int matricula, DateTime data) =>
            new JObject { ["MatriculaID"] = matricula, ["TipoEnsino"] = 1, ["Data"] = data.ToString("yyyy-MM-dd"), ["HorarioAtendimento"] = "Terça-feira 10:00", ["Assunto"] = "Notas" }.ToString();

        [Fact]
        public void Guardian_SeesTheDirectorsHours_AsksForAnAppointment_AndCancelsTheRequest()
        {
            Dados();
            var token = DadosAplicacaoTests.TokenAna();

            var horas = JArray.Parse(Program.Send("GET", "/api/atendimento/1/1", token: token).Body);
            Assert.Equal(new[] { "Terça-feira 10:00 Sala 12", "Quinta-feira 15:00 Sala 12" }, horas.Select(h => $"{h["Dia"]} {h["HoraInicio"]} {h["Local"]}"));
            Assert.All(horas, h => Assert.Equal("Marta Dias", (string)h["Professor"]));

            // A request three days ahead creates appointment 2, next to the seeded appointment 1.
            var pedido = JObject.Parse(Program.Send("POST", "/api/atendimento/pedir", Pedido(1, DateTime.Today.AddDays(3)), token).Body);
            Assert.True((bool)pedido["Sucesso"]);
            var lista = JArray.Parse(Program.Send("GET", "/api/atendimento/getatendimentosdt/1/1/1/false", token: token).Body);
            Assert.Equal(new[] { 1, 2 }, lista.Select(a => (int)a["AtendimentoDTID"]));
            // Only the guardian's own new request can be cancelled; the school-scheduled
            // appointment 1 reports PodeCancelar false.
            Assert.Equal(new[] { false, true }, lista.Select(a => (bool)a["PodeCancelar"]));
            var detalhe = JObject.Parse(Program.Send("GET", "/api/atendimento/getatendimentodtdetalhe/2", token: token).Body);
            // A fresh request has Estado 1, and PedidoPor holds the login name behind the token.
            Assert.Equal(("Notas", 1, "ana", "Ana Silva"), ((string)detalhe["Assunto"], (int)detalhe["Estado"], (string)detalhe["PedidoPor"], (string)detalhe["Aluno"]));

            // Appointment 2 is a request, not a scheduled appointment, so cancelaragendada refuses
            // it and cancelarpedida accepts it. The detail then reads Estado 3, and a second
            // cancelarpedida fails.
            Assert.False((bool)JObject.Parse(Program.Send("GET", "/api/atendimento/cancelaragendada/2", token: token).Body)["Sucesso"]);
            Assert.True((bool)JObject.Parse(Program.Send("GET", "/api/atendimento/cancelarpedida/2", token: token).Body)["Sucesso"]);
            Assert.Equal(3, (int)JObject.Parse(Program.Send("GET", "/api/atendimento/getatendimentodtdetalhe/2", token: token).Body)["Estado"]);
            Assert.False((bool)JObject.Parse(Program.Send("GET", "/api/atendimento/cancelarpedida/2", token: token).Body)["Sucesso"]);
        }

        [Fact]
        public void Pedir_RefusesAPastDay_AnotherStudent_AndAClassThatDoesntLetGuardiansAsk()
        {
            Dados();
            var token = DadosAplicacaoTests.TokenAna();

            var passado = JObject.Parse(Program.Send("POST", "/api/atendimento/pedir", Pedido(1, DateTime.Today.AddDays(-1)), token).Body);
            Assert.Equal("Não é possível pedir um atendimento para uma data passada.", (string)passado["Mensagem"]);
            // Enrolment 2 is another student's, so both the request and the listing answer 401
            // rather than an empty result. The count shows that neither this call nor the past-day
            // request wrote a row.
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("POST", "/api/atendimento/pedir", Pedido(2, DateTime.Today), token).Status);
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/atendimento/getatendimentosdt/2/1/1/true", token: token).Status);
            Assert.Equal(1L, SQL.Scalar(BdItem.Mensagens, "SELECT count(*) FROM AtendimentoDT"));
            // With the flag off, even a valid request for the user's own enrolment returns 401.
            Dados(eePodeSolicitar: false);
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("POST", "/api/atendimento/pedir", Pedido(1, DateTime.Today), token).Status);
        }

        [Fact]
        public void AnotherStudentsAppointment_IsNotShown_Cancelled_Printed_OrMailed()
        {
            Dados();
            // Moving the only appointment to enrolment 2 and student 2 makes it another student's.
            // The final Estado check proves the refused cancel routes left it unchanged.
            SQL.Execute(BdItem.Mensagens, "UPDATE AtendimentoDT SET Fk_Matricula = 2, Fk_Aluno = 2");
            var token = DadosAplicacaoTests.TokenAna();

            foreach (var rota in new[] { "getatendimentodtdetalhe", "cancelarpedida", "cancelaragendada" })
                Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", $"/api/atendimento/{rota}/1", token: token).Status);
            foreach (var rota in new[] { "imprimirqrcode", "enviarparaemailqrcode" })
                Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("POST", "/api/atendimento/" + rota, "{\"AtendimentoDTID\":1}", token).Status);
            Assert.Equal(2, (int)SQL.Scalar(BdItem.Mensagens, "SELECT Estado FROM AtendimentoDT"));
        }

        [Fact]
        public void QRCode_HoldsTheScheduledAppointment_AndIsMailedToTheStudentsGuardians()
        {
            Dados();
            var token = DadosAplicacaoTests.TokenAna();
            // Mail is written as files under App_Data/Mail of the Nancy root path. The folder is
            // deleted here so that the later Single() sees only this test's message.
            var pasta = Path.Combine(new DefaultRootPathProvider().GetRootPath(), "App_Data", "Mail");
            if (Directory.Exists(pasta)) Directory.Delete(pasta, true);

            var pdf = JObject.Parse(Program.Send("POST", "/api/atendimento/imprimirqrcode", "{\"AtendimentoDTID\":1}", token).Body);
            // The expected PDF is rebuilt with QRCoder from the same text, ECC level Q, forced
            // UTF-8 and 10 pixels per module, so the endpoint's output must match it byte for
            // byte. The '/' in dd/MM/yyyy takes the current culture's date separator.
            var texto = $"Atendimento 1\nAluno: Ana Silva\nDiretor de turma: Marta Dias\nData: {DateTime.Today.AddDays(7):dd/MM/yyyy} 10:00\nLocal: Sala 12";
            var esperado = new PdfByteQRCode(new QRCodeGenerator().CreateQrCode(texto, QRCodeGenerator.ECCLevel.Q, true)).GetGraphic(10);
            Assert.Equal(("CodigoQRAcessoReuniao.pdf", Convert.ToBase64String(esperado)), ((string)pdf["nomeRpt"], (string)pdf["rpt"]));

            // The answer is the JSON string of the address the mail went to.
            Assert.Equal("\"mae@ex.pt\"", Program.Send("POST", "/api/atendimento/enviarparaemailqrcode", "{\"AtendimentoDTID\":1}", token).Body);
            var mail = File.ReadAllText(Directory.GetFiles(pasta).Single());
            Assert.Contains("To: mae@ex.pt", mail);
            // Line breaks are stripped because the base64 attachment is wrapped across lines in
            // the mail file; its first 60 characters are enough to find it.
            Assert.Contains(Convert.ToBase64String(esperado).Substring(0, 60), mail.Replace("\r", "").Replace("\n", ""));

            // With Estado 1 the appointment is no longer scheduled. Printing then gives the Aviso,
            // mailing returns an empty string, and the folder still holds a single mail.
            SQL.Execute(BdItem.Mensagens, "UPDATE AtendimentoDT SET Estado = 1");
            Assert.Equal("Não existem registos para imprimir.", (string)JObject.Parse(Program.Send("POST", "/api/atendimento/imprimirqrcode", "{\"AtendimentoDTID\":1}", token).Body)["Aviso"]);
            Assert.Equal("\"\"", Program.Send("POST", "/api/atendimento/enviarparaemailqrcode", "{\"AtendimentoDTID\":1}", token).Body);
            Assert.Single(Directory.GetFiles(pasta));
        }
    }
}
