/*
 * Exercises the questionnaire routes through Program.Send, with a guardian token from
 * RenovacaoTests.Dados, by saving answers and reading them back. Seccoes is the one section used
 * by the renewal, school-year and municipality questionnaires, and Respostas builds a save request
 * for it, so each test varies only the option and km text it sends. Saves answer with the plain
 * text true or false, and Respondidas pulls one question's stored answers out of a GET body. The
 * activity-plan and characterisation tests use their own JSON shapes.
 */
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>
    /// The questionnaires a guardian answers for their student: the renewal's (rmat), the school year's (generis), the
    /// municipality's, the activity plan's (PAA, an outside app) and the characterisation form.
    /// </summary>
    [Collection("database")]
    public class QuestionariosTests
    {
        /// <summary>A section with a required Sim/Nao question (q1) and an optional whole-number one (q2).</summary>
        private const string Seccoes = "[{\"Nome\":\"Geral\",\"Perguntas\":[{\"ID\":\"q1\",\"Texto\":\"Usa transporte?\",\"Ativo\":true,\"RespostaObrigatoria\":true,\"TipoDeResposta\":3," +
            "\"OpcoesDeResposta\":[{\"ID\":\"s\",\"Valor\":\"Sim\"},{\"ID\":\"n\",\"Valor\":\"Nao\"}]},{\"ID\":\"q2\",\"Texto\":\"Quantos km?\",\"Ativo\":true,\"Ordem\":2,\"TipoDeResposta\":6}]}]";

        /// <summary>Answers to the section: an option id for q1 and a text for q2 (none: unanswered).</summary>
        private static string Respostas(string id, int idAluno, string opcao, string km, int anoLetivo = 0) => new JObject
        {
            ["ID"] = id, ["idAluno"] = idAluno, ["anoLetivo"] = anoLetivo,
            ["Seccoes"] = new JArray(new JObject
            {
                ["Perguntas"] = new JArray(
                    new JObject { ["ID"] = "q1", ["Obrigatoria"] = true, ["TipoResposta"] = 3, ["OpcoesResposta"] = JArray.Parse("[{\"ID\":\"s\",\"Valor\":\"Sim\"}]"),
                        ["Respostas"] = opcao == null ? new JArray() : new JArray(new JObject { ["IDResposta"] = opcao, ["Valor"] = "texto do cliente" }) },
                    new JObject { ["ID"] = "q2", ["TipoResposta"] = 6, ["Respostas"] = km == null ? new JArray() : new JArray(new JObject { ["IDResposta"] = "", ["Valor"] = km }) }),
            }),
        }.ToString();

        /// <summary>
        /// Flattens the questions of every section and picks the one with the given ID; Single
        /// throws when none or more than one match, so the test fails there.
        /// </summary>
        private static JToken Respondidas(string body, string pergunta) =>
            JObject.Parse(body)["Seccoes"].SelectMany(s => s["Perguntas"]).Single(p => (string)p["ID"] == pergunta)["Respostas"];

        [Fact]
        public void Rmat_AnswersAreShownAgainAndPrintedOnTheRenewalProof()
        {
            var token = RenovacaoTests.Dados();
            // The two 2024 renewal questionnaires differ in level and sections; the GET for
            // student 1 must return the level 6 one, named Renovacao.
            SQL.Execute(BdItem.Mensagens, "INSERT INTO QRenovacao (Titulo, AnoLetivo, Fk_Nivel, Ativo, Seccoes) VALUES ('Outro ano', 2024, 7, true, '[]'), ('Renovacao', 2024, 6, true, @p0)", Seccoes);
            Assert.Equal("Renovacao", (string)JObject.Parse(Program.Send("GET", "/api/questionario/rmat/2024/1/", token: token).Body)["Nome"]);

            // q1 is required, so leaving it unanswered gives false.
            Assert.Equal("false", Program.Send("POST", "/api/questionario/rmat/saveQuestionario/", Respostas("2", 1, null, "3"), token).Body);
            // q2 has answer type 6, and tres is not a whole number, so the save fails.
            Assert.Equal("false", Program.Send("POST", "/api/questionario/rmat/saveQuestionario/", Respostas("2", 1, "s", "tres"), token).Body);
            // q2 is optional, so sending no answer to it is accepted.
            Assert.Equal("true", Program.Send("POST", "/api/questionario/rmat/saveQuestionario/", Respostas("2", 1, "s", null), token).Body);
            // This later save, with 12 km, is the answer the renewal proof prints below.
            Assert.Equal("true", Program.Send("POST", "/api/questionario/rmat/saveQuestionario/", Respostas("2", 1, "s", "12"), token).Body);
            // The stored Valor is the option's text from the questionnaire, Sim, not the texto do
            // cliente that the request sent.
            Assert.Equal("Sim", (string)Respondidas(Program.Send("GET", "/api/questionario/rmat/2024/1/", token: token).Body, "q1").Single()["Valor"]);

            // The answers reach the proof once the renewal is done; saveLog returns its PDF, which
            // the test reads as text.
            RenovacaoTests.Renova(token);
            var pdf = RenovacaoTests.Pdf(Program.Send("GET", "/api/renovacao/saveLog/1", token: token).Body);
            Assert.Contains("Resposta: Sim", pdf);
            Assert.Contains("Resposta: 12", pdf);
        }

        [Fact]
        public void Generis_AnsweredQuestionnairesShowTheirAnswersAndLeaveTheCountToAnswer()
        {
            var token = RenovacaoTests.Dados();
            Program.Clear(BdItem.Mensagens, "QGeneris", "QGenerisResposta", "AnoLectivo");
            SQL.Execute(BdItem.Mensagens, "INSERT INTO AnoLectivo (Ano, Activo) VALUES (2024, true)");
            // The three questionnaires get ids 1 to 3 in insert order: Fechado closed two days
            // ago, Cantina stays open nine more days and Biblioteca five. All three use the same
            // Seccoes as @p0.
            SQL.Execute(BdItem.Mensagens, "INSERT INTO QGeneris (Titulo, AnoLetivo, Inicio, Termo, Seccoes) VALUES ('Fechado', 2024, now() - interval '9 days', now() - interval '2 days', @p0), " +
                "('Cantina', 2024, now() - interval '1 day', now() + interval '9 days', @p0), ('Biblioteca', 2024, now() - interval '1 day', now() + interval '5 days', @p0)", Seccoes);

            // All three are listed, the closed one included, in name order rather than insert
            // order.
            Assert.Equal(new[] { "Biblioteca", "Cantina", "Fechado" }, JArray.Parse(Program.Send("GET", "/api/questionario/generis/1/2024/", token: token).Body).Select(q => (string)q["Nome"]));
            // The count is keyed by student id, here 1, and includes only the two open
            // questionnaires.
            Assert.Equal(2, (int)JObject.Parse(Program.Send("GET", "/api/questionario/generis/totalPorResponder/1/", token: token).Body)["1"]);
            // Id 1 is Fechado, past its end date, so even a complete answer is refused.
            Assert.Equal("false", Program.Send("POST", "/api/questionario/generis/saveQuestionario/", Respostas("1", 1, "s", "1"), token).Body);
            // Id 2 is open, but q1 is required, so this save fails too.
            Assert.Equal("false", Program.Send("POST", "/api/questionario/generis/saveQuestionario/", Respostas("2", 1, null, "1"), token).Body);

            Assert.Equal("true", Program.Send("POST", "/api/questionario/generis/saveQuestionario/", Respostas("2", 1, "n", "4"), token).Body);
            var cantina = Program.Send("GET", "/api/questionario/generis/single/2/1/", token: token).Body;
            Assert.True((bool)JObject.Parse(cantina)["Respondido"]);
            Assert.Equal("Nao", (string)Respondidas(cantina, "q1").Single()["Valor"]);
            // Answering Cantina drops the count from 2 to 1, leaving Biblioteca as the only one
            // still to answer.
            Assert.Equal(1, (int)JObject.Parse(Program.Send("GET", "/api/questionario/generis/totalPorResponder/1/", token: token).Body)["1"]);
            Assert.Equal("Biblioteca", (string)JArray.Parse(Program.Send("GET", "/api/questionario/generis/porResponder/1/2024/", token: token).Body).Single()["Nome"]);
            var doUtilizador = JArray.Parse(Program.Send("GET", "/api/questionario/generis/user/", token: token).Body);
            // Respondido is a JSON boolean, and joining it to a string prints it as True or False,
            // with a capital.
            Assert.Equal(new[] { "Biblioteca:False", "Cantina:True", "Fechado:False" }, doUtilizador.Select(q => q["Nome"] + ":" + q["Respondido"]));
            Assert.All(doUtilizador, q => Assert.Equal("Ana Silva", (string)q["Aluno"]));
        }

        [Fact]
        public void Municipios_AnswersSavedAreWhatTheNextGetShows()
        {
            var token = RenovacaoTests.Dados();
            Program.Clear(BdItem.Mensagens, "MatriculaDadosExtraQuestionario", "NomeAnoEscolar");
            // ModelPersistence is not cleared here, so the upsert turns the switch on whether or
            // not the key is already there.
            SQL.Execute(BdItem.Mensagens, "INSERT INTO ModelPersistence (Chave, Valor) VALUES ('MATRICULASDADOSEXTRA', 'true') ON CONFLICT (Chave) DO UPDATE SET Valor = 'true'");
            // School year 6 belongs to level 1, which ties the level 1 municipality questionnaire
            // to the year 6 in the GET path.
            SQL.Execute(BdItem.Mensagens, "INSERT INTO NomeAnoEscolar (Pk_NomeAnoEscolar, Fk_NivelEnsino) VALUES (6, 1)");
            SQL.Execute(BdItem.Mensagens, "INSERT INTO MatriculaDadosExtraQuestionario (NivelEnsino, AnoLetivo, Ativo, Seccoes) VALUES (1, 2024, true, @p0)", Seccoes);
            // Before any save, the unanswered q2 still carries one answer with an empty Valor.
            Assert.Equal("", (string)Respondidas(Program.Send("GET", "/api/questionario/municipios/1/2024/6", token: token).Body, "q2").Single()["Valor"]);

            Assert.Equal("false", Program.Send("POST", "/api/questionario/municipios/saveQuestionario/", "{\"idAluno\":1,\"anoLetivo\":2024}", token).Body);
            // The year is passed as 2024 here, because Respostas defaults it to 0.
            Assert.Equal("true", Program.Send("POST", "/api/questionario/municipios/saveQuestionario/", Respostas("1", 1, "s", "7", 2024), token).Body);
            var guardado = Program.Send("GET", "/api/questionario/municipios/1/2024/6", token: token).Body;
            Assert.Equal("Ana Silva", (string)JObject.Parse(guardado)["nomeAluno"]);
            // Unlike in the renewal test, the check here is on the option id kept in IDResposta.
            Assert.Equal("s", (string)Respondidas(guardado, "q1").Single()["IDResposta"]);
            Assert.Equal("7", (string)Respondidas(guardado, "q2").First()["Valor"]);
        }

        [Fact]
        public void Paa_QuestionnaireIsTakenByTheActivityPlanAppAndGivenBack()
        {
            var token = RenovacaoTests.Dados();
            var questionario = "{\"processo\":101,\"anoLetivo\":2023,\"Perguntas\":[{\"Pergunta\":\"Gostou?\",\"Resposta\":\"Sim\"},{\"Pergunta\":\"Repetia?\",\"Resposta\":\"Nao\"}]}";

            // A body without processo and anoLetivo is refused with StatusCode 400 inside the
            // JSON, not through the HTTP status.
            Assert.Equal(400, (int)JObject.Parse(Program.Send("POST", "/api/paa/questionario", "{\"Perguntas\":[]}", token).Body)["StatusCode"]);
            Assert.True((bool)JObject.Parse(Program.Send("POST", "/api/paa/questionario", questionario, token).Body)["OK"]);
            // The GET for process 101 and year 2023 returns what was posted, compared as JSON
            // trees, so key order and spacing do not matter.
            Assert.True(JToken.DeepEquals(JObject.Parse(questionario), JObject.Parse(Program.Send("GET", "/api/paa/questionario/101/2023", token: token).Body)));
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/paa/questionario/102/2023", token: token).Status);
        }

        [Fact]
        public void Caracterizacao_IsAnsweredOnceAfterThePost()
        {
            var token = RenovacaoTests.Dados();
            Program.Clear(BdItem.Mensagens, "DadosExtra", "DadosExtraAluno", "DadosExtraSubmetido", "DadosExtraEnquadramento");
            // Enables the menu view under that key and reloads the views configuration before any
            // request is sent.
            MenusControllerTests.Views(("73452AD5::1", true));
            MenuAuthorizer.ReloadViewsConfiguration();
            // The father's name feeds the second group's alias, Dados de Joao Silva.
            SQL.Execute(BdItem.Mensagens, "UPDATE IdentAluno SET Pai = 'Joao Silva' WHERE Pk_IdentAluno = 1");
            // Three questions: PC with Sim/Nao options and Desp with two options, both in the
            // student group, and Prof with no options, in the father's group.
            SQL.Execute(BdItem.Mensagens, "INSERT INTO DadosExtra (AnoLectivo, Categoria, OrdemCategoria, Legenda, Propriedade, Ordem, TipoResposta, OpcoesRespostas) VALUES " +
                "(2024, 'Dados dos Alunos', 1, 'Computador?', 'PC', 1, 2, '[\"Sim\",\"Nao\"]'), (2024, 'Dados dos Alunos', 1, 'Desportos', 'Desp', 2, 3, '[\"Futebol\",\"Xadrez\"]'), " +
                "(2024, 'Dados do Pai', 2, 'Profissao', 'Prof', 1, 1, '[]')");
            // Builds one group holding one question and its chosen answers; the POST takes an
            // array of these.
            string Resposta(string grupo, string pergunta, int ordem, string propriedade, params string[] respostas) =>
                new JObject { ["Grupo"] = grupo, ["Questionarios"] = new JArray(new JObject { ["Pergunta"] = pergunta, ["Ordem"] = ordem, ["Propriedade"] = propriedade, ["Respondidas"] = new JArray(respostas) }) }.ToString();

            var form = JObject.Parse(Program.Send("GET", "/api/caracterizacao/1/1", token: token).Body);
            // The stored category Dados dos Alunos is shown as Dados do Aluno, and Dados do Pai
            // takes the father's name.
            Assert.Equal(new[] { "Dados do Aluno", "Dados de Joao Silva" }, form["Packages"].Select(p => (string)p["GrupoAlias"]));
            Assert.Equal("false", Program.Send("GET", "/api/caracterizacao/respondido/1/1", token: token).Body);
            // Sent with the text Outra? instead of the stored legend Computador?, the answer gets
            // the failure warning.
            Assert.Equal("Não foi possível gravar as alterações.", (string)JObject.Parse(Program.Send("POST", "/api/caracterizacao/1/1", "[" + Resposta("Dados dos Alunos", "Outra?", 1, "PC", "Sim") + "]", token).Body)["Aviso"]);

            // PC is left out, Desp gets both of its options and Prof gets a free text; this is
            // accepted.
            var respostas = "[" + Resposta("Dados dos Alunos", "Desportos", 2, "Desp", "Futebol", "Xadrez") + "," + Resposta("Dados do Pai", "Profissao", 1, "Prof", "Carpinteiro") + "]";
            Assert.Equal("Alterações gravadas com sucesso.", (string)JObject.Parse(Program.Send("POST", "/api/caracterizacao/1/1", respostas, token).Body)["Aviso"]);
            Assert.Equal("true", Program.Send("GET", "/api/caracterizacao/respondido/1/1", token: token).Body);
            var respondidas = JObject.Parse(Program.Send("GET", "/api/caracterizacao/1/1", token: token).Body)["Packages"].SelectMany(p => p["Questionarios"]).ToDictionary(q => (string)q["Propriedade"], q => q["Respondidas"]);
            Assert.Equal(new[] { "Futebol", "Xadrez" }, respondidas["Desp"].Select(x => (string)x));
            Assert.Equal("Carpinteiro", (string)respondidas["Prof"].Single());
            // Once the form is submitted, posting the same answers again is refused with this
            // warning.
            Assert.Equal("Não é possivel submeter um questionário já submetido.", (string)JObject.Parse(Program.Send("POST", "/api/caracterizacao/1/1", respostas, token).Body)["Aviso"]);
        }
    }
}
