/*
 * Tests the enrolment renewal routes under api/renovacao against a seeded database. Dados resets
 * the tables that a renewal reads and writes, and seeds one passed enrolment with its marks, a
 * guardian and a school text. It then returns the guardian's token, which every request carries.
 * Renova posts a fixed renewal form, and Pdf turns the base64 "rpt" field of a report answer into
 * text that assertions can search. The tests follow a saved renewal through its flag, its stored
 * form, its PDF log and attachment, then check the form's helper routes and the refusal of an
 * enrolment that is not the student's.
 */
using System;
using System.Linq;
using System.Text;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>The enrolment renewal of a guardian's student (api/renovacao): the form, its saving and the logged PDF proof.</summary>
    [Collection("database")]
    public class RenovacaoTests
    {
        /// <summary>LoginTests' data with Ana's enrolment in the 6th year (passed), her marks, guardian and school texts.</summary>
        internal static string Dados()
        {
            // LoginTests.Dados runs first so that enrolment 1 and the guardian account exist
            // before the updates below change them.
            LoginTests.Dados();
            // These tables are reset before seeding, so the single-row assertions later (one log,
            // zero renewals, idRenovacao 1) do not see rows left by other tests in the shared
            // "database" collection.
            Program.Clear(BdItem.basico, "Disciplina", "AvaliacaoPeriodo", "RenovacaoMatricula", "EncarregadoEducacao", "Configuracao");
            Program.Clear(BdItem.imagens, "LogRenovacaoMatricula");
            Program.Clear(BdItem.Mensagens, "QRenovacao", "QRenovacaoResposta", "PreMatricula");
            // The consultation preferences are replaced as one JSON value, and the form flag
            // routes tested below read them.
            SQL.Execute(BdItem.Mensagens, "UPDATE ModelPersistence SET Valor = @p0 WHERE Chave = 'PREFERENCIASCONSULTA'",
                "{\"AnoLetivosDisponiveis\":[{\"Ano\":2024,\"Tipo\":1}],\"MostraEMRRenovacao\":true}");
            // Enrolment 1 is put in level 6 and marked as passing, which the checkAlunoPassaDeAno
            // and PDF assertions rely on.
            SQL.Execute(BdItem.basico, "UPDATE Matricula SET Fk_Nivel = 6, Transita = true, TransitaExtenso = 'Transita' WHERE Pk_Matricula = 1");
            SQL.Execute(BdItem.basico, "INSERT INTO Disciplina (NomeExtenso) VALUES ('Matematica'), ('Portugues'), ('Ingles')");
            SQL.Execute(BdItem.basico, "INSERT INTO AvaliacaoPeriodo (Fk_Matricula, Fk_Disciplina, Periodo, Classificacao) VALUES (1, 1, 3, '2'), (1, 2, 3, '4'), (1, 3, 3, '1'), (1, 2, 2, '2')");
            SQL.Execute(BdItem.basico, "INSERT INTO EncarregadoEducacao (Fk_Matricula, Nome) VALUES (1, 'Maria Silva')");
            SQL.Execute(BdItem.basico, "INSERT INTO Configuracao (Fk_Escola, TextoTopoBoletim) VALUES (1, 'Topo')");
            // The token is the guardian's, not the student's, so every renewal route here is
            // exercised with a guardian session.
            return LoginTests.Token("mae@ex.pt", "segredo2");
        }

        /// <summary>The text of the PDF a report route answers with.</summary>
        internal static string Pdf(string body) => Encoding.GetEncoding(1252).GetString(Convert.FromBase64String((string)JObject.Parse(body)["rpt"]));

        /// <summary>
        /// The form asks for a school change with "Escola B" and a sibling name, and these values
        /// reappear in getEmptyRenovacao and the proof PDF. The default enrolment 1 is Ana's, and
        /// the refusal test passes 2.
        /// </summary>
        internal static string Renova(string token, int idMatricula = 1) => Program.Send("POST", "/api/renovacao/saveRenovacao/",
            new JObject { ["idAluno"] = 1, ["idMatricula"] = idMatricula, ["mudarEscola"] = true, ["escola1"] = "Escola B", ["nomeIrmao"] = "Rui" }.ToString(), token).Body;

        [Fact]
        public void Renovacao_IsSavedThenItsProofIsLoggedAndDownloadable()
        {
            var token = Dados();
            // Before anything is saved, verificaJaRenovou answers "false". After Renova it turns
            // "true", which ties the flag to the stored row.
            Assert.Equal("false", Program.Send("GET", "/api/renovacao/verificaJaRenovou/1", token: token).Body);

            Assert.Equal("true", Renova(token));
            Assert.Equal("true", Program.Send("GET", "/api/renovacao/verificaJaRenovou/1", token: token).Body);
            var renovacao = JObject.Parse(Program.Send("GET", "/api/renovacao/getEmptyRenovacao/1", token: token).Body);
            Assert.Equal(("Escola B", "Rui", 1), ((string)renovacao["escola1"], (string)renovacao["nomeIrmao"], (int)renovacao["idRenovacao"]));

            // saveLog answers with the proof PDF and records it, and the record is what getLog
            // lists next.
            Assert.Contains("Escola B", Pdf(Program.Send("GET", "/api/renovacao/saveLog/1", token: token).Body));
            var log = JArray.Parse(Program.Send("GET", "/api/renovacao/getLog/1", token: token).Body).Single();
            // The log code is compared as a whole string, and Single() also asserts that exactly
            // one log row exists.
            Assert.Equal("101-1-1-1", (string)log["codigo"]);
            // The attachment is fetched by the log row's id and holds the student's name.
            Assert.Contains("Ana Silva", Pdf(Program.Send("GET", "/api/renovacao/getAnexoLog/" + (int)log["id"], token: token).Body));
        }

        [Fact]
        public void Renovacao_FormFlagsPassAndSubjectsFailedInTheLastTerm()
        {
            var token = Dados();

            Assert.Equal("true", Program.Send("GET", "/api/renovacao/moralObrigatorio/", token: token).Body);
            Assert.Equal("false", Program.Send("GET", "/api/renovacao/mostraTransferencia/", token: token).Body);
            Assert.Equal("true", Program.Send("GET", "/api/renovacao/checkAlunoPassaDeAno/1/1", token: token).Body);
            Assert.Equal("false", Program.Send("GET", "/api/renovacao/checkAlunoPassaDeAno/1/2", token: token).Body);
            // Only term-3 marks count: Matematica '2', Portugues '4' and Ingles '1'. The earlier
            // term-2 '2' in Portugues is ignored, so the failed list is Ingles and Matematica,
            // returned in alphabetical order.
            Assert.Equal(new[] { "Ingles", "Matematica" }, JArray.Parse(Program.Send("GET", "/api/renovacao/listaDisciplinasReprovacao/1", token: token).Body).Select(x => (string)x));
            // The guardian's name comes from the EncarregadoEducacao row that was seeded for
            // enrolment 1.
            Assert.Equal("Maria Silva", (string)JObject.Parse(Program.Send("GET", "/api/renovacao/getEncEducacaoParaRenovacao/1", token: token).Body)["Nome"]);
        }

        [Fact]
        public void Renovacao_OfAnotherStudentsEnrolmentIsRefused()
        {
            var token = Dados();

            // Enrolment 2 is not linked to the signed-in guardian's student, so reading it is
            // answered with 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/renovacao/getEmptyRenovacao/2", token: token).Status);
            // Saving is refused with a message in the body rather than a status, and the count
            // below confirms that nothing was inserted.
            Assert.Contains("não é do aluno", Renova(token, idMatricula: 2));
            Assert.Equal(0L, SQL.Scalar(BdItem.basico, "SELECT count(*) FROM RenovacaoMatricula"));
        }
    }
}
