/*
 * Checks the attendance endpoints: absences counted by subject and kind against the class limits,
 * support-lesson absences, presences in non-teaching activities and absences in extracurricular
 * activities. Each test seeds through AgendaTests.Dados, adds the rows it counts, sometimes
 * rebuilds the vocational database, and reads the JSON as Ana through Get. Requests for an
 * enrolment that is not hers answer 401.
 */
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>Absences by subject, support lessons, non-teaching and extracurricular activities (api/assiduidade...).</summary>
    [Collection("database")]
    public class AssiduidadeTests
    {
        /// <summary>
        /// Parses as JToken because most answers are arrays but the extracurricular one is an
        /// object.
        /// </summary>
        private static JToken Get(string path) => JToken.Parse(Program.Send("GET", path, token: DadosAplicacaoTests.TokenAna()).Body);

        [Fact]
        public void Assiduidade_CountsEachKindBySubject_WithTheClassLimits()
        {
            AgendaTests.Dados();
            // Adds five absences for Ana: three in Matemática, of types 1, 3 and 1 (one justified,
            // one recovered), and two in Português. With the seeded Monday absence, Matemática has
            // four.
            SQL.Execute(BdItem.basico, "INSERT INTO Falta (Fk_Matricula, Fk_Disciplina, Data, Fk_TipoFalta, Justificada, Recuperada) VALUES " +
                "(1, 1, now(), 1, true, false), (1, 1, now(), 3, false, false), (1, 1, now(), 1, false, true), (1, 2, now(), 2, false, false), (1, 2, now(), 5, false, false)");
            // Only Matemática gets limits; Português has none, and its MaxAbsences comes back as
            // 0.
            SQL.Execute(BdItem.basico, "INSERT INTO LimiteFaltas (Fk_Turma, Fk_Disciplina, MaximoFaltas, MaximoFaltasInjustificadas) VALUES (1, 1, 12, 6)");

            var faltas = Get("/api/assiduidade/1/1");
            var mat = faltas.Single(x => (string)x["Disciplina"] == "Matemática");
            // Expected Matemática counts are 2 unjustified, 1 justified, 1 disciplinary and 1
            // recovered, with limits of 6 and 12 from LimiteFaltas, all read as doubles.
            Assert.Equal(new[] { 2.0, 1, 1, 1, 6, 12 }, new[] { "UnjustifiedAbsences", "JustifiedAbsences", "DisciplinaryAbsences", "RecoveryIAbsences", "MaxUnjustifiedAbsences", "MaxAbsences" }.Select(k => (double)mat[k]));
            var pt = faltas.Single(x => (string)x["Disciplina"] == "Português");
            // Rui's seeded Português absence is on enrolment 2, so Português shows only the two
            // added ones, one material and one homework.
            Assert.Equal(new[] { 1.0, 1, 0 }, new[] { "MaterialAbsences", "HomeworkAbsences", "MaxAbsences" }.Select(k => (double)pt[k]));
            // RequestDetails is the relative path to the subject's detail: enrolment 1, type 1 and
            // subject id 2.
            Assert.Equal("api/faltas/1/1/2", (string)pt["RequestDetails"]);
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/assiduidade/2/1", token: DadosAplicacaoTests.TokenAna()).Status);

            // A vocational enrolment lists the absences of the student's vocational enrolments of that year.
            Program.Clear(BdItem.profissional, "Turma", "Matricula", "Disciplina", "Falta");
            SQL.Execute(BdItem.profissional, "INSERT INTO Turma (Designacao, Fk_Ano, AnoLectivo) VALUES ('TIS', 10, 2024)");
            // Enrolments 1 and 2 are Ana's for 2024 and 2023; enrolment 3 is Rui's.
            SQL.Execute(BdItem.profissional, "INSERT INTO Matricula (Fk_Aluno, Fk_Turma, AnoLectivo, DataMatricula) VALUES (1, 1, 2024, now()), (1, 1, 2023, now()), (2, 1, 2024, now())");
            SQL.Execute(BdItem.profissional, "INSERT INTO Disciplina (Designacao) VALUES ('Redes')");
            // Two absences are on the 2024 enrolment and one on the 2023 enrolment.
            SQL.Execute(BdItem.profissional, "INSERT INTO Falta (Fk_Matricula, Fk_Disciplina, Data) VALUES (1, 1, now()), (1, 1, now()), (2, 1, now())");
            var redes = ((JArray)Get("/api/assiduidade/1/2")).Single();
            Assert.Equal("Redes", (string)redes["Disciplina"]);
            // Only the 2024 enrolment's two absences count; the 2023 one is left out.
            Assert.Equal(2, (double)redes["UnjustifiedAbsences"]);
            // Enrolment 3 is Rui's.
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/assiduidade/3/2", token: DadosAplicacaoTests.TokenAna()).Status);
        }

        [Fact]
        public void AssiduidadeApoio_TheSupportAbsences_RegularAndVocational()
        {
            AgendaTests.Dados();
            // Adds two support absences for Ana, of types 1 and 2 a week apart, and one for Rui
            // that must not be counted.
            SQL.Execute(BdItem.basico, "INSERT INTO FaltaApoio (Fk_Aluno, AnoLectivo, Fk_Disciplina, Fk_ProfessorApoio, Grupo, Data, HoraInicio, HoraTermo, Fk_TipoFalta) VALUES " +
                "(1, 2024, 1, 2, 'G1', '2024-12-02', '15:00', '15:50', 1), (1, 2024, 1, 2, 'G1', '2024-12-09', '15:00', '15:50', 2), (2, 2024, 1, 2, 'G1', '2024-12-09', '15:00', '15:50', 1)");
            var apoio = Get("/api/assiduidadeApoio/1/1").Single();
            Assert.Equal("Matemática", (string)apoio["Nome"]);
            Assert.Equal(new[] { 1.0, 1 }, new[] { "UnjustifiedAbsences", "MaterialAbsences" }.Select(k => (double)apoio[k]));
            // Dates come out as dd/MM/yyyy in the culture AspNetConfig applies, and each detail
            // names its kind.
            Assert.Equal(new[] { "02/12/2024 15:00 - 15:50 Falta de presença", "09/12/2024 15:00 - 15:50 Falta de material" }, apoio["Faltas"].Select(f => $"{f["Data"]} {f["Hora"]} {f["Tipo"]}"));

            Program.Clear(BdItem.profissional, "Turma", "Matricula", "AnoLectivo", "Disciplina", "FaltaApoio");
            // The 2024 year runs from 2024-09-01 to 2025-06-30, so the second absence, on
            // 2025-07-02, falls after it.
            SQL.Execute(BdItem.profissional, "INSERT INTO AnoLectivo (Ano, P1DataInicio, P3DataFim) VALUES (2024, '2024-09-01', '2025-06-30')");
            SQL.Execute(BdItem.profissional, "INSERT INTO Turma (Designacao, Fk_Ano, AnoLectivo) VALUES ('TIS', 10, 2024)");
            SQL.Execute(BdItem.profissional, "INSERT INTO Matricula (Fk_Aluno, Fk_Turma, AnoLectivo, DataMatricula) VALUES (1, 1, 2024, now())");
            SQL.Execute(BdItem.profissional, "INSERT INTO Disciplina (Designacao) VALUES ('Programação')");
            SQL.Execute(BdItem.profissional, "INSERT INTO FaltaApoio (Fk_Aluno, AnoLectivo, Fk_Disciplina, Grupo, Data, HoraInicio, HoraTermo, Justificada) VALUES " +
                "(1, 2024, 1, 'P1', '2024-12-02', '14:00', '15:00', true), (1, 2024, 1, 'P1', '2025-07-02', '14:00', '15:00', false)");
            var pro = Get("/api/assiduidadeApoio/1/2").Single();
            // Both absences count in the totals, one justified and one not, including the one
            // after the year's end.
            Assert.Equal(new[] { 1.0, 1 }, new[] { "UnjustifiedAbsences", "JustifiedAbsences" }.Select(k => (double)pro[k]));
            // The detail keeps to the school year's terms.
            Assert.Equal("02/12/2024", (string)pro["Faltas"].Single()["Data"]);
        }

        [Fact]
        public void Atividades_TheNonTeachingAndExtracurricularActivities()
        {
            AgendaTests.Dados();
            SQL.Execute(BdItem.basico, "INSERT INTO ActividadesNaoLectiva (Actividade) VALUES ('Robótica')");
            // Two runs of the activity are added, 2024 (row 1) and 2023 (row 2); the 2023 presence
            // below belongs to row 2.
            SQL.Execute(BdItem.basico, "INSERT INTO ProfessorActividadesNaoLectiva (Fk_ActividadeNaoLectiva, AnoLectivo) VALUES (1, 2024), (1, 2023)");
            SQL.Execute(BdItem.basico, "INSERT INTO PresencaActividadeNaoLectiva (Fk_ProfessorActividadeNaoLectiva, Fk_Aluno, Data, Hora, Presente, Justificada) VALUES " +
                "(1, 1, '2024-12-03', '16:00', true, false), (1, 1, '2024-12-10', '16:00', false, false), (1, 1, '2024-12-17', '16:00', false, true), (2, 1, '2023-12-10', '16:00', false, false)");
            var robotica = Get("/api/assiduidadeAtividades/1/1").Single();
            // Only 2024 rows count: one presence, one unjustified absence and one justified
            // absence. The 2023 absence is left out.
            Assert.Equal(new[] { 1.0, 1, 1 }, new[] { "UnjustifiedAbsences", "JustifiedAbsences", "Presences" }.Select(k => (double)robotica[k]));
            // The detail lists absences only, not the day she was present.
            Assert.Equal(new[] { "10/12/2024", "17/12/2024" }, robotica["Faltas"].Select(f => (string)f["Data"]));

            SQL.Execute(BdItem.basico, "INSERT INTO AtividadeExtraFalta (Fk_Aluno, AnoLectivo, Atividade, Data, Hora, Fk_TipoFalta) VALUES (1, 2024, 'Natação', '2024-12-02', '17:00', 4), (1, 2024, 'Natação', '2024-12-09', '17:00', 1)");
            // Without the CONFIGINOVARALUNOS setting, the answer reports UsaAtivsExtra false.
            SQL.Execute(BdItem.Mensagens, "DELETE FROM ModelPersistence WHERE Chave = 'CONFIGINOVARALUNOS'");
            Assert.False((bool)Get("/api/assiduidadeAtividadesExtra/1/1")["UsaAtivsExtra"]);
            // With UsaAtividadesExtra on, the answer carries the Assiduidade list.
            SQL.Execute(BdItem.Mensagens, "INSERT INTO ModelPersistence (Chave, Valor) VALUES ('CONFIGINOVARALUNOS', '{\"UsaAtividadesExtra\":true}')");
            var natacao = Get("/api/assiduidadeAtividadesExtra/1/1")["Assiduidade"].Single();
            // The two Natação rows give one unjustified and one punctuality absence, and the 2
            // December punctuality absence is listed first.
            Assert.Equal(new[] { 1.0, 1 }, new[] { "UnjustifiedAbsences", "PunctualityAbsences" }.Select(k => (double)natacao[k]));
            Assert.Equal("Falta de pontualidade", (string)natacao["Faltas"][0]["Tipo"]);
        }
    }
}
