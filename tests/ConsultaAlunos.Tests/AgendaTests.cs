/*
 * Exercises the agenda endpoints end to end. Each test seeds the databases through Dados, sends
 * requests with a login token through Program.Send and reads the JSON answer. Dados builds on
 * LoginTests.Dados, enables every view the agenda checks and reloads MenuAuthorizer. It then
 * clears and refills the tables the agenda reads, with dates set relative to the current week
 * through Dia, so the results do not depend on the run date. The tests cover the weekly list, its
 * grouped form, the latest-entries list for regular and vocational enrolments, guardians' messages
 * about a lesson and the menu switch.
 */
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>The agenda of an enrolment (api/agenda..., api/agendaProf): lessons with absences, the class agenda, tests, activities.</summary>
    [Collection("database")]
    public class AgendaTests
    {
        /// <summary>SQL for a day of the current week: Monday + n days.</summary>
        internal static string Dia(int n) => $"(date_trunc('week', now())::date + {n})";

        /// <summary>
        /// LoginTests.Dados (Ana, enrolment 1, and Rui, enrolment 2, in regular class 1 of 2024) and the school days' data: the 2024
        /// year from 90 days ago to 90 days on; teachers M. Sousa (1) and J. Lima (2); Matemática (1) on Mondays 08:30 and Português (2)
        /// on Wednesdays 10:30; Ana missed this Monday's Matemática; the class agenda has a note of last Monday; a Matemática test on
        /// Wednesday 10:30; Ana swims on Tuesday at 17:00. Class 1 lets guardians write to the teachers and grades behaviour 2 and 5.
        /// </summary>
        internal static void Dados()
        {
            LoginTests.Dados();
            // Enables sixteen views, each of the four keys paired with the types 1 to 4 as
            // key::type. The authorizer only sees the change after the reload on the next line.
            MenusControllerTests.Views(new[] { "BB259B05", "F8F6FAD7", "3A902E3E", "F143F190" }.SelectMany(m => new[] { 1, 2, 3, 4 }.Select(t => (m + "::" + t, true))).ToArray());
            MenuAuthorizer.ReloadViewsConfiguration();
            Program.Clear(BdItem.Mensagens, "Professor", "AnoLectivo", "Horario", "Sala", "HorarioMensagemEE");
            // Empties every table the agenda, attendance and behaviour tests write to, so rows
            // left by an earlier test cannot show up in a later test's counts.
            Program.Clear(BdItem.basico, "Falta", "Disciplina", "Horario", "AgendaTurma", "MarcacaoAvaliacao", "AtividadeExtraHorario", "AtividadeExtraFalta", "Comportamento",
                "Sumario", "SumarioAnexo", "LimiteFaltas", "FaltaApoio", "ActividadesNaoLectiva", "ProfessorActividadesNaoLectiva", "PresencaActividadeNaoLectiva");
            SQL.Execute(BdItem.Mensagens, "INSERT INTO Professor (Nome, NomeReduzido) VALUES ('Maria Sousa', 'M. Sousa'), ('João Lima', 'J. Lima')");
            SQL.Execute(BdItem.Mensagens, "INSERT INTO AnoLectivo (Ano, AnoLectivo, Activo, P1DataInicio, P3DataFim) VALUES (2024, '2024/2025', true, now() - interval '90 days', now() + interval '90 days')");
            // Grade 6 is marked inactive, so ComportamentoTests expects the legend to list only
            // grades 2 and 5. ConfigTurmaSMS supplies the EEPodeEnviarMensagensDocentes flag that
            // every week entry reports.
            SQL.Execute(BdItem.basico, "UPDATE Turma SET DadosExtra = @p0 WHERE Pk_Turma = 1", "{\"ConfigTurmaSMS\":{\"EEPodeEnviarMensagensDocentes\":true},\"Comportamento\":{\"Graus\":[" +
                "{\"Grau\":2,\"Descricao\":\"Perturba\",\"Positiva\":false,\"Ativo\":true},{\"Grau\":5,\"Descricao\":\"Exemplar\",\"Positiva\":true,\"Ativo\":true},{\"Grau\":6,\"Descricao\":\"Antigo\",\"Ativo\":false}]}}");
            SQL.Execute(BdItem.basico, "INSERT INTO Disciplina (Designacao, Abreviatura, NomeReduzido) VALUES ('Matemática', 'MAT', 'Mat'), ('Português', 'PT', 'Port')");
            // Schedule row 1 is Matemática on day 1 (Monday, 08:30-09:20) and row 2 is Português
            // on day 3 (Wednesday, 10:30-11:20). The guardian's message test posts Id 2, the
            // Wednesday lesson.
            SQL.Execute(BdItem.basico, "INSERT INTO Horario (Fk_Turma, Fk_Disciplina, Fk_Professor, DiaSemana, HoraInicio, HoraTermo) VALUES (1, 1, 1, 1, '08:30', '09:20'), (1, 2, 2, 3, '10:30', '11:20')");
            // Ana's absence falls on this week's Monday lesson and Rui's on Wednesday's; only
            // Ana's should reach enrolment 1's agenda.
            SQL.Execute(BdItem.basico, $"INSERT INTO Falta (Fk_Matricula, Fk_Disciplina, Data, Hora) VALUES (1, 1, {Dia(0)}, '08:30'), (2, 2, {Dia(2)}, '10:30')");
            // Dated last Monday, so the week view leaves it out, while agendaProf, which lists the
            // latest entries beyond this week, returns it as its third entry.
            SQL.Execute(BdItem.basico, $"INSERT INTO AgendaTurma (Fk_Turma, Fk_Disciplina, Fk_Professor, Data, HoraInicio, HoraTermo, Descricao) VALUES (1, 2, 2, {Dia(-7)}, '10:30', '11:20', 'Trazer o livro')");
            // The test is in Matemática but placed at Wednesday 10:30, the Português lesson's
            // slot, which is the slot the grouped view joins.
            SQL.Execute(BdItem.basico, $"INSERT INTO MarcacaoAvaliacao (Fk_Turma, Fk_Disciplina, Fk_Professor, DataAvaliacao, HoraInicio, HoraTermo, TipoAvaliacao, Comentarios) VALUES (1, 1, 1, {Dia(2)}, '10:30', '11:20', 'Teste', 'Capítulos 1 a 3')");
            SQL.Execute(BdItem.basico, $"INSERT INTO AtividadeExtraHorario (AnoLectivo, Fk_Aluno, Atividade, Data, HoraInicio, HoraTermo) VALUES (2024, 1, 'Natação', {Dia(1)}, '17:00', '18:00')");
        }

        /// <summary>
        /// Parses the body as a JSON array, so a refusal whose body is not an array would throw
        /// here; tests expecting refusals call Program.Send directly and read the status.
        /// </summary>
        private static JArray Get(string path, string token) => JArray.Parse(Program.Send("GET", path, token: token).Body);

        [Fact]
        public void Semana_LessonsWithTheirAbsences_TheTestAndTheActivity()
        {
            Dados();
            // Logged in as the guardian. The path gives enrolment 1 and teaching type 1, the
            // regular data; the vocational cases below use 2.
            var semana = Get("/api/agenda/semana/1/1", LoginTests.Token("mae@ex.pt", "segredo2"));

            // Lessons are titled by abbreviation, the test by type and subject, and the activity
            // by name. Last Monday's class note is outside this week, and Rui's absence stays off
            // Ana's lessons.
            Assert.Equal(new[] { "MAT", "PT", "Teste (Matemática)", "Natação" }, semana.Select(x => (string)x["Titulo"]));
            // Fonte gives each entry's source: 1 for lessons, 2 for assessments, 3 for
            // extracurricular activities. The list follows that order rather than the date, which
            // is why Tuesday's swim comes last.
            Assert.Equal(new[] { 1, 1, 2, 3 }, semana.Select(x => (int)x["Fonte"]));
            Assert.Equal("- Falta de presença", (string)semana[0]["DescricaoFalta"]);
            Assert.Equal("M. Sousa", (string)semana[0]["Professor"]);
            Assert.Equal("Capítulos 1 a 3", (string)semana[2]["Informacao"]);
            // On every entry the guardian may justify absences, and the class setting lets them
            // write to teachers.
            Assert.All(semana, x => Assert.True((bool)x["PodeJustificarFaltas"] && (bool)x["EEPodeEnviarMensagensDocentes"]));
            // The student sees the same agenda but may not justify; Rui's enrolment is refused.
            Assert.False((bool)Get("/api/agenda/semana/1/1", DadosAplicacaoTests.TokenAna())[0]["PodeJustificarFaltas"]);
            // Enrolment 2 is Rui's, so Ana's token gets a 401 rather than an empty list.
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/agenda/semana/2/1", token: DadosAplicacaoTests.TokenAna()).Status);
        }

        [Fact]
        public void Semana_AnAgendaEntryOrAssessmentWithoutATime_IsStillShown()
        {
            Dados();
            // Neither row has HoraInicio or HoraTermo; both are placed on Friday, Dia(4).
            SQL.Execute(BdItem.basico, $"INSERT INTO AgendaTurma (Fk_Turma, Fk_Disciplina, Fk_Professor, Data, Descricao) VALUES (1, 2, 2, {Dia(4)}, 'Visita de estudo')");
            SQL.Execute(BdItem.basico, $"INSERT INTO MarcacaoAvaliacao (Fk_Turma, Fk_Disciplina, Fk_Professor, DataAvaliacao, TipoAvaliacao) VALUES (1, 2, 2, {Dia(4)}, 'Ficha')");

            var titulos = Get("/api/agenda/semana/1/1", DadosAplicacaoTests.TokenAna()).Select(x => (string)x["Titulo"]).ToList();
            Assert.Contains("Visita de estudo", titulos);
            // An assessment is titled with its type and the subject's full name even without a
            // time.
            Assert.Contains("Ficha (Português)", titulos);
        }

        [Fact]
        public void Agrupada_JoinsTheEntriesOfTheSameTime_AndHiddenAbsencesAreLeftOut()
        {
            Dados();
            // The grouped view turns Titulo and Fonte into arrays per time slot. Single requires
            // exactly one slot with more than one entry, the Wednesday 10:30 one.
            var grupo = Get("/api/agenda/agrupada/semana/1/1", DadosAplicacaoTests.TokenAna()).Single(x => ((JArray)x["Titulo"]).Count > 1);
            Assert.Equal(new[] { "PT", "Teste (Matemática)" }, grupo["Titulo"].Select(x => (string)x));
            Assert.Equal(new[] { 1, 2 }, grupo["Fonte"].Select(x => (int)x));

            // Switching off this view key hides absences. The Monday Matemática lesson, first in
            // the list, then reports TemFalta false although Ana's absence is still in the table.
            MenusControllerTests.Views(("3A902E3E::1", false));
            MenuAuthorizer.ReloadViewsConfiguration();
            Assert.False((bool)Get("/api/agenda/semana/1/1", DadosAplicacaoTests.TokenAna())[0]["TemFalta"]);
        }

        [Fact]
        public void AgendaProf_TheLatestEntries_RegularWithTheTeachers_AndVocational()
        {
            Dados();
            // The last segment caps the count. With 2, only the two newest entries come back,
            // Wednesday's test before Tuesday's swim, and the week's lessons are not listed.
            var agenda = Get("/api/agendaProf/1/1/2", DadosAplicacaoTests.TokenAna());
            Assert.Equal(new[] { "Teste (M. Sousa - Matemática)", "Natação" }, agenda.Select(x => (string)x["Evento"]));
            Assert.Equal("M. Sousa", (string)agenda[0]["Professor"]);
            // Raising the cap to 3 brings in last Monday's class note as the third and oldest
            // entry.
            Assert.Equal("Trazer o livro", (string)Get("/api/agendaProf/1/1/3", DadosAplicacaoTests.TokenAna())[2]["Evento"]);

            // The vocational database is rebuilt with one 2024 enrolment of Ana's and one Thursday
            // assessment, Dia(3), with no teacher.
            Program.Clear(BdItem.profissional, "Turma", "Matricula", "AnoLectivo", "Disciplina", "AgendaTurma", "MarcacaoAvaliacao");
            SQL.Execute(BdItem.profissional, "INSERT INTO AnoLectivo (Ano, P1DataInicio, P3DataFim) VALUES (2024, now() - interval '90 days', now() + interval '90 days')");
            SQL.Execute(BdItem.profissional, "INSERT INTO Turma (Designacao, Fk_Ano, AnoLectivo) VALUES ('TIS', 10, 2024)");
            SQL.Execute(BdItem.profissional, "INSERT INTO Matricula (Fk_Aluno, Fk_Turma, AnoLectivo, DataMatricula) VALUES (1, 1, 2024, now())");
            SQL.Execute(BdItem.profissional, "INSERT INTO Disciplina (Designacao) VALUES ('Programação')");
            SQL.Execute(BdItem.profissional, $"INSERT INTO MarcacaoAvaliacao (Fk_Turma, Fk_Disciplina, DataAvaliacao, HoraInicio, HoraTermo, TipoAvaliacao) VALUES (1, 1, {Dia(3)}, '09:00', '10:30', 'Projeto')");
            var pro = Get("/api/agendaProf/1/2/5", DadosAplicacaoTests.TokenAna())[0];
            // Without a teacher the event is just type and subject, unlike the regular test's "M.
            // Sousa - Matemática".
            Assert.Equal("Projeto (Programação)", (string)pro["Evento"]);
            // PrettyDate ends with the start and end times in parentheses.
            Assert.EndsWith("(09:00-10:30)", (string)pro["PrettyDate"]);

            // The annual plan's activities come from the main app, by the student's process number (a new one: the app keeps what it is sent).
            var processo = new System.Random().Next(100000, 999999);
            // The main app finds students by process number, so Ana's identity row gets the new
            // number before the activity is sent.
            SQL.Execute(BdItem.Mensagens, "UPDATE IdentAluno SET NumeroProcesso = @p0 WHERE Pk_IdentAluno = 1", processo);
            // Posts the activity to the main app, whose base address is the Ligacoes.Main setting;
            // the activity is one day, 30 days from today.
            using (var client = new System.Net.WebClient())
                client.UploadString(System.Configuration.ConfigurationManager.AppSettings["Ligacoes.Main"] + "api/activities", new JObject
                {
                    ["processo"] = processo.ToString(), ["anoLetivo"] = 2024, ["NomeAtividade"] = "Visita de estudo",
                    ["lDatas"] = new JArray(new JObject { ["data"] = System.DateTime.Today.AddDays(30), ["inicio"] = "09:00", ["termo"] = "17:30" }),
                }.ToString());
            // Being 30 days ahead, it is newer than every seeded entry, so a cap of 1 returns it
            // alone, labelled as coming from the annual plan.
            Assert.Equal("Visita de estudo (Plano anual de atividades)", (string)Get("/api/agendaProf/1/1/1", DadosAplicacaoTests.TokenAna())[0]["Evento"]);
        }

        [Fact]
        public void Enviar_KeepsTheGuardiansMessageAboutALesson_ForTheirOwnStudentOnly()
        {
            Dados();
            var token = LoginTests.Token("mae@ex.pt", "segredo2");
            // Posts a message about schedule row 2 for enrolment 1 of regular teaching, varying
            // only the student and the text, and returns the raw body.
            string Enviar(int alunoId, string mensagem) => Program.Send("POST", "/api/agenda/enviar",
                new JObject { ["Id"] = 2, ["Mensagem"] = mensagem, ["MatriculaId"] = 1, ["AlunoId"] = alunoId, ["TipoEnsino"] = 1 }.ToString(), token).Body;

            // The body is true when the message is kept, false for a blank message, and the text
            // Unauthorized when the student is not the guardian's.
            Assert.Equal("true", Enviar(1, "A Ana vai faltar."));
            Assert.Equal("false", Enviar(1, " "));
            Assert.Equal("Unauthorized", Enviar(2, "Outro aluno"));
            // Also refused: the right student paired with Rui's enrolment.
            Assert.Equal("Unauthorized", Program.Send("POST", "/api/agenda/enviar",
                new JObject { ["Id"] = 2, ["Mensagem"] = "Outra matrícula", ["MatriculaId"] = 2, ["AlunoId"] = 1, ["TipoEnsino"] = 1 }.ToString(), token).Body);
            // Only the first message reached HorarioMensagemEE. It is stored with schedule id 2,
            // Aplicacao 0, Ana's student id and the guardian's login as the user.
            Assert.Equal("2|0|1|A Ana vai faltar.|mae@ex.pt", SQL.Scalar(BdItem.Mensagens, "SELECT string_agg(concat_ws('|', IdHorario, Aplicacao, Fk_Aluno, Mensagem, Utilizador), ',') FROM HorarioMensagemEE"));
        }

        [Fact]
        public void Mostrar_FollowsTheAgendaMenu()
        {
            // Turns key BB259B05 on for type 1 and off for type 2; mostrar answers each type from
            // that flag.
            MenusControllerTests.Views(("BB259B05::1", true), ("BB259B05::2", false));
            MenuAuthorizer.ReloadViewsConfiguration();
            Assert.Equal("true", Program.Send("GET", "/api/agenda/mostrar/1", token: DadosAplicacaoTests.TokenAna()).Body);
            Assert.Equal("false", Program.Send("GET", "/api/agenda/mostrar/2", token: DadosAplicacaoTests.TokenAna()).Body);
            // The vocational agendaProf follows the same switch, so with type 2 off the request is
            // refused.
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/agendaProf/1/2/5", token: DadosAplicacaoTests.TokenAna()).Status);
        }
    }
}
