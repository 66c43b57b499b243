/*
 * Drives the chat endpoints in one test. It seeds three teachers (two with user accounts), the
 * guardian of enrolment 1 and class 1's timetable, then lists the contacts, sends a message,
 * injects a reply plus a message to someone else, and reads the conversation. It ends by expecting
 * 401 for another student's enrolment and for a class that is not the enrolment's.
 */
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>A guardian's conversations with the class's teachers (api/chat/...).</summary>
    [Collection("database")]
    public class ChatTests
    {
        [Fact]
        public void Guardian_WritesToTheDirector_AndSeesTheConversationWithTheReplyMarkedRead()
        {
            LoginTests.Dados();
            Program.Clear(BdItem.Mensagens, "Professor", "EncarregadoEducacao", "MensagemChat");
            Program.Clear(BdItem.basico, "Horario");
            // Teacher 3 teaches the class but has no Utilizadores row, and the contacts list
            // leaves them out. The director, teacher 1, comes first with TipoDestinatario 3, even
            // though the timetable rows list teachers 3 and 2 before it.
            SQL.Execute(BdItem.Mensagens, "INSERT INTO Professor (Nome) VALUES ('Marta Dias'), ('João Reis'), ('Rita Sem Conta')");
            SQL.Execute(BdItem.Mensagens, "INSERT INTO EncarregadoEducacao (Nome, Email) VALUES ('Maria Silva', 'mae@ex.pt')");
            SQL.Execute(BdItem.utilizadores, "INSERT INTO Utilizadores (Email, Password, Fk_Professor) VALUES ('marta@escola.pt', '', 1), ('joao@escola.pt', '', 2)");
            SQL.Execute(BdItem.basico, "UPDATE Turma SET Fk_DirectorTurma = 1; UPDATE Matricula SET Fk_EncarregadoEducacao = 1 WHERE Pk_Matricula = 1");
            SQL.Execute(BdItem.basico, "INSERT INTO Horario (Fk_Turma, Fk_Professor) VALUES (1, 3), (1, 2), (1, 1)");
            var token = DadosAplicacaoTests.TokenAna();

            var contactos = JArray.Parse(Program.Send("GET", "/api/chat/contactos/1/1/1", token: token).Body);
            Assert.Equal(new[] { "Marta Dias marta@escola.pt 3", "João Reis joao@escola.pt 2" }, contactos.Select(c => $"{c["Nome"]} {c["Destinatario"]} {c["TipoDestinatario"]}"));

            string Mensagem(string texto) => new JObject { ["MatriculaId"] = 1, ["Destinatario"] = "marta@escola.pt", ["TipoDestinatario"] = 3, ["Mensagem"] = texto }.ToString();
            Program.Send("POST", "/api/chat/enviar", Mensagem("Bom dia"), token);
            // The reply is dated one minute ahead so that it sorts after the guardian's message.
            // The second row goes to another guardian's address and must not appear in this
            // conversation.
            SQL.Execute(BdItem.Mensagens, "INSERT INTO MensagemChat (Emissor, TipoEmissor, Destinatario, TipoDestinatario, Mensagem, Data) VALUES " +
                "('marta@escola.pt', 3, 'mae@ex.pt', 1, 'Olá', now() + interval '1 minute'), ('marta@escola.pt', 3, 'outro@ex.pt', 1, 'Para outro', now())");
            // A blank text still returns the conversation, and the assertion below finds only two
            // messages, so the blank one is not stored.
            var conversa = JArray.Parse(Program.Send("POST", "/api/chat/enviar", Mensagem(" "), token).Body);

            Assert.Equal(new[] { "Bom dia True False", "Olá False False" }, conversa.Select(m => $"{m["Mensagem"]} {m["Enviada"]} {m["Lida"]}"));
            // Reading through mensagens with no text marks the incoming reply as read: index 1 now
            // has Lida true, where enviar had left it false.
            Assert.True((bool)JArray.Parse(Program.Send("POST", "/api/chat/mensagens", Mensagem(null), token).Body)[1]["Lida"]);
            // Another student's enrolment, or a class that isn't the enrolment's, is refused.
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/chat/contactos/2/1/1", token: token).Status);
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/chat/contactos/1/1/2", token: token).Status);
            // The body names enrolment 2 and carries text, so both routes must check the enrolment
            // before reading or storing anything.
            foreach (var rota in new[] { "mensagens", "enviar" })
                Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("POST", "/api/chat/" + rota, new JObject { ["MatriculaId"] = 2, ["Mensagem"] = "x" }.ToString(), token).Status);
        }
    }
}
