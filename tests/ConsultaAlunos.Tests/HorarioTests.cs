/*
 * Tests the weekly timetable endpoint for three kinds of enrolment; each test starts from
 * AgendaTests.Dados. Horario sends a GET with TokenAna's token and parses the JSON array. As the
 * assertions show, the route's second segment picks the teaching type (2 vocational, 3 recurrent,
 * 4 secondary, 1 regular with no rows), and the date segment selects the week whose lessons are
 * returned.
 */
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>The week's timetable (api/horario/...) of a vocational, a recurrent-education and a secondary student.</summary>
    [Collection("database")]
    public class HorarioTests
    {
        private static JArray Horario(string path) => JArray.Parse(Program.Send("GET", "/api/horario/" + path, token: DadosAplicacaoTests.TokenAna()).Body);

        [Fact]
        public void Horario_TheWeeksLessons_OfAVocationalAndARecurrentClass()
        {
            AgendaTests.Dados();
            // Each database gets the same class, enrolment, subject and two weekly rows, and only
            // the subject name differs, so the Celula text shows which database answered.
            foreach (var bd in new[] { BdItem.profissional, BdItem.recorrentes })
            {
                Program.Clear(bd, "Turma", "Matricula", "Disciplina", "Horario");
                SQL.Execute(bd, "INSERT INTO Turma (Designacao, Fk_Ano, AnoLectivo) VALUES ('T', 10, 2024)");
                SQL.Execute(bd, "INSERT INTO Matricula (Fk_Aluno, Fk_Turma, AnoLectivo, DataMatricula) VALUES (1, 1, 2024, now())");
                SQL.Execute(bd, "INSERT INTO Disciplina (Designacao) VALUES (@p0)", bd == BdItem.profissional ? "Programação" : "Cidadania");
                // DiaSemana 4 is inserted before 2, yet the result lists Tuesday first, so the
                // endpoint orders by day. For a Wednesday in the route, DiaSemana 2 gives
                // DiaFriendly the day before and 4 the day after.
                SQL.Execute(bd, "INSERT INTO Horario (Fk_Turma, Fk_Disciplina, DiaSemana, HoraInicio, HoraTermo) VALUES (1, 1, 4, '11:00', '12:30'), (1, 1, 2, '09:00', '10:30')");
            }

            var pro = Horario("1/2/2024-12-11/1");
            Assert.Equal(new[] { "10/12/2024 09:00 Terça-feira", "12/12/2024 11:00 Quinta-feira" }, pro.Select(x => $"{x["DiaFriendly"]} {x["HoraInicio"]} {x["DiaSemana"]}"));
            Assert.Equal("Programação", (string)pro[0]["Celula"]);
            Assert.Equal("Cidadania", (string)Horario("1/3/2024-12-11/1")[1]["Celula"]);
            // Another school year's week has none of the vocational enrolment's lessons; regular classes have no timetable here.
            Assert.Empty(Horario("1/2/2023-12-13/1"));
            Assert.Empty(Horario("1/1/2024-12-11/1"));
        }

        [Fact]
        public void Horario_OfASecondaryEnrolment_ItsShiftsActivitiesAndSupport_WithTheirRooms()
        {
            AgendaTests.Dados();
            Program.Clear(BdItem.basico, "LinhaMatricula", "OfertaTurno", "OfertaCurricular", "MatrizCurricular", "CorrespondenciaTipoDisciplinasSecundario", "FichaApoio");
            // Subject 1 is in option group 0 and subject 2 in group 3. The enrolment lines take
            // shift 1 of the first offer and shift 2 of the second, so a secondary Horario row has
            // to match on subject, group, shift number and subject type to show.
            SQL.Execute(BdItem.basico, "INSERT INTO MatrizCurricular (Fk_Disciplina, Fk_GrupoOpcaoDisciplinar) VALUES (1, 0), (2, 3)");
            SQL.Execute(BdItem.basico, "INSERT INTO OfertaCurricular (Fk_Turma, Fk_MatrizCurricular) VALUES (1, 1), (1, 2)");
            SQL.Execute(BdItem.basico, "INSERT INTO OfertaTurno (Fk_OfertaCurricular, Numero) VALUES (1, 1), (2, 2)");
            SQL.Execute(BdItem.basico, "INSERT INTO CorrespondenciaTipoDisciplinasSecundario (Fk_MatrizCurricular, Fk_TipoDisciplina) VALUES (1, 1), (2, 2)");
            SQL.Execute(BdItem.basico, "INSERT INTO LinhaMatricula (Fk_Matricula, Fk_OfertaTurno) VALUES (1, 1), (1, 2)");
            SQL.Execute(BdItem.basico, "INSERT INTO ActividadesNaoLectiva (Actividade) VALUES ('Robótica')");
            // AlunosInscritos holds a quoted, comma-separated list of student ids. Row 1 includes
            // student 1, and row 2 only student 12, so the test expects just the first activity's
            // slot.
            SQL.Execute(BdItem.basico, "INSERT INTO ProfessorActividadesNaoLectiva (Fk_ActividadeNaoLectiva, AnoLectivo, AlunosInscritos) VALUES (1, 2024, '''1'',''2'''), (1, 2024, '''12''')");
            SQL.Execute(BdItem.basico, "INSERT INTO FichaApoio (Fk_Aluno, AnoLectivo, Fk_Disciplina, Grupo) VALUES (1, 2024, 1, 'G1')");
            SQL.Execute(BdItem.Mensagens, "INSERT INTO Sala (Abreviatura) VALUES ('S12'), ('LAB')");
            // The fourth row falls in the following week, and the third is shift 1 of subject 2,
            // which the enrolment does not take; neither appears in the result.
            SQL.Execute(BdItem.Mensagens, "INSERT INTO Horario (Fk_Turma, Fk_Disciplina, Fk_GrupoOpcaoDisciplinar, NumeroTurno, Fk_TipoDisciplina, Fk_Sala, Dia, HoraInicio, HoraTermo) VALUES " +
                "(1, 1, 0, 1, 1, 1, '2024-12-09', '08:30', '09:20'), (1, 2, 3, 2, 2, 2, '2024-12-11', '10:30', '11:20'), (1, 2, 3, 1, 2, 2, '2024-12-11', '14:00', '14:50'), (1, 1, 0, 1, 1, 1, '2024-12-16', '08:30', '09:20')");
            // These rows are activity slots and a support slot. Group G1 matches the student's
            // FichaApoio, so that slot appears as "AP - Mat".
            SQL.Execute(BdItem.Mensagens, "INSERT INTO Horario (Fk_ProfessorActividadeNaoLectiva, GrupoApoio, Fk_Sala, Dia, HoraInicio, HoraTermo) VALUES (1, NULL, 2, '2024-12-12', '16:00', '17:00'), (2, NULL, 2, '2024-12-13', '16:00', '17:00'), (0, 'G1', 1, '2024-12-10', '15:00', '15:50')");

            // Cells come out in time order across the week, each with the room's Abreviatura in
            // parentheses.
            Assert.Equal(new[] { "Mat (S12)", "AP - Mat (S12)", "Port (LAB)", "Robótica (LAB)" }, Horario("1/4/2024-12-11/1").Select(x => (string)x["Celula"]));
            // With no enrolment lines, activities or support sheets the week is empty.
            Program.Clear(BdItem.basico, "LinhaMatricula", "ProfessorActividadesNaoLectiva", "FichaApoio");
            Assert.Empty(Horario("1/4/2024-12-11/1"));
        }
    }
}
