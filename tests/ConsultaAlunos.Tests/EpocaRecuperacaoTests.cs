/*
 * Tests the recovery-period routes on top of the grades fixture from NotasTests.
 * getEpocasRecuperacao lists the periods with the modules the student can recover. save takes a
 * JSON body that signs up for modules or cancels sign-ups, and the reply's OK and Message carry
 * the outcome. The refusal tests match the exact message texts.
 */
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>The recovery periods of a vocational student (api/epocarecuperacao): the modules to recover and the sign-ups.</summary>
    [Collection("database")]
    public class EpocaRecuperacaoTests
    {
        /// <summary>Ana failed Routing and Algoritmos and passed Redes locais (Rui failed Routing); a closed period and an open one (at most 1 subject, 2 modules).</summary>
        private static void Dados()
        {
            NotasTests.Dados();
            // Module marks for enrolment 1: 15 on module 1, 8 on module 2 and 7 on module 3. Only
            // the lines of the 8 and 7 marks (2 and 3) are listed to recover, and enrolment 2 adds
            // a failed mark for another student.
            SQL.Execute(BdItem.profissional, "INSERT INTO ModuloAvaliacao (Fk_Matricula, Fk_Modulo, Nota, Data) VALUES (1, 1, '15', '2024-10-15'), (1, 2, '8', '2025-02-10'), (1, 3, '7', '2024-11-02'), (2, 2, '6', '2025-02-10')");
            // The open period's dates are relative to now(), so it stays open whatever day the
            // tests run; it allows 1 subject and 2 modules.
            SQL.Execute(BdItem.profissional, "INSERT INTO EpocaRecuperacao (Fk_Escola, AnoLectivo, Nome, Activa, DataInicio, DataFim, MaximoDisciplinas, MaximoModulos) VALUES " +
                "(1, 2024, 'Setembro', false, '2024-09-01', '2024-09-10', 0, 0), (1, 2024, 'Especial', true, now()::date - 5, now()::date + 5, 1, 2)");
        }

        /// <summary>
        /// Posts to save with student 1's token and returns the parsed reply.
        /// </summary>
        private static JObject Salva(string json) => JObject.Parse(Program.Send("POST", "/api/epocarecuperacao/save/", json, DadosAplicacaoTests.TokenAna()).Body);

        /// <summary>
        /// Builds a body that signs enrolment 1 up to subject 1 with the given module lines; e.g.
        /// Inscrever(2, 2) gives DisciplinasParaInscrever [{IdDisciplina:1,
        /// Modulos:[{IdLinhaMatriculaModulo:2}]}] and an empty ModulosParaRemover. Doubled braces
        /// are literal braces in the interpolated string.
        /// </summary>
        private static string Inscrever(int epoca, params int[] linhas) =>
            $"{{\"IdMatricula\":1,\"IdEpoca\":{epoca},\"DisciplinasParaInscrever\":[{{\"IdDisciplina\":1,\"Modulos\":[{string.Join(",", linhas.Select(l => $"{{\"IdLinhaMatriculaModulo\":{l}}}"))}]}}],\"ModulosParaRemover\":[]}}";

        [Fact]
        public void EpocasRecuperacao_ListTheModulesToRecover_AndTheSignUpIsStored()
        {
            Dados();
            var epocas = NotasTests.Get("/api/epocarecuperacao/getEpocasRecuperacao/1");
            // The active period is listed first, and only it can be changed.
            Assert.Equal(2, (int)epocas["EpocaAtivaId"]);
            Assert.Equal(new[] { "Especial|True|True| | Máximo de disciplinas: 1 | Máximo de módulos: 2", "Setembro|False|False|" },
                epocas["EpocasRecuperacao"].Select(e => $"{e["NomeEpoca"]}|{e["EpocaAtiva"]}|{e["PodeAlterar"]}|{e["DatasMostrarMaximo"]}"));
            var modulos = epocas["EpocasRecuperacao"][0]["Disciplinas"].SelectMany(d => d["Modulos"].Select(m => $"{d["NomeDisciplina"]} {m["NomeModulo"]} {m["IdLinhaMatriculaModulo"]} {m["Estado"]}"));
            Assert.Equal(new[] { "Programação Algoritmos 3 Não inscrito", "Redes Routing 2 Não inscrito" }, modulos);

            // Passing the failure message as the assertion's text shows why a save was refused.
            var ok = Salva(Inscrever(2, 2));
            Assert.True((bool)ok["OK"], (string)ok["Message"]);
            var inscrito = NotasTests.Get("/api/epocarecuperacao/getEpocasRecuperacao/1")["EpocasRecuperacao"][0]["Disciplinas"].Single(d => (string)d["NomeDisciplina"] == "Redes")["Modulos"].Single();
            Assert.Equal("Inscrito Cancelar", $"{inscrito["Estado"]} {inscrito["DescricaoAcao"]}");
            // A successful sign-up also adds exactly one notification for the student.
            Assert.Equal(1L, SQL.Scalar(BdItem.profissional, "SELECT count(*) FROM Notificacao WHERE Fk_Aluno = 1"));

            // Cancelling needs the IdProvaRecuperacao read back from the listing together with the
            // line id; afterwards no sign-up rows remain.
            var cancela = Salva($"{{\"IdMatricula\":1,\"IdEpoca\":2,\"DisciplinasParaInscrever\":[],\"ModulosParaRemover\":[{{\"IdProvaRecuperacao\":{inscrito["IdProvaRecuperacao"]},\"IdLinhaMatriculaModulo\":2}}]}}");
            Assert.True((bool)cancela["OK"]);
            Assert.Equal(0L, SQL.Scalar(BdItem.profissional, "SELECT count(*) FROM ProvaRecuperacao"));
        }

        [Fact]
        public void Save_RefusesClosedPeriods_ModulesNotTheStudents_AndSignUpsOverTheLimits()
        {
            Dados();
            // Period 1 is closed, so any change is refused before the modules are checked.
            Assert.Equal("Alterações disponíveis apenas para época ativa.", (string)Salva(Inscrever(1, 2))["Message"]);
            Assert.Equal("Dados inválidos.", (string)Salva(Inscrever(2, 4))["Message"]);
            Assert.Equal("Dados inválidos.", (string)Salva(Inscrever(2, 1))["Message"]);
            SQL.Execute(BdItem.profissional, "INSERT INTO ProvaRecuperacao (Fk_EpocaRecuperacao, Fk_Aluno, Fk_LinhaMatriculaModulo) VALUES (2, 1, 3)");
            Assert.Equal("Número máximo de disciplinas excedido.", (string)Salva(Inscrever(2, 2))["Message"]);
            // The refused save stored nothing; only the row inserted directly remains.
            Assert.Equal(1L, SQL.Scalar(BdItem.profissional, "SELECT count(*) FROM ProvaRecuperacao"));
            // Enrolment 2 is not in the token's students, so the request is refused with 401
            // instead of an error message.
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("POST", "/api/epocarecuperacao/save/", "{\"IdMatricula\":2,\"IdEpoca\":2}", DadosAplicacaoTests.TokenAna()).Status);
        }
    }
}
