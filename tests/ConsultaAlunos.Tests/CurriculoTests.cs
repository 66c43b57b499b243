/*
 * Tests of the api/curriculos routes, all against the same seeded catalogue. Each test first calls
 * Dados, which clears and refills the subject, course and offer tables. It then calls the routes
 * through Get with the token of student 1 and compares the returned names, joined in order by
 * Nomes. The CursoDisciplina and Turma rows refer to subjects and courses by the ids they get in
 * insertion order, 1 to 6, so inserting rows in a different order changes what every assertion
 * expects.
 */
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>The curricula and courses on offer (api/curriculos/...).</summary>
    [Collection("database")]
    public class CurriculoTests
    {
        /// <summary>
        /// Courses of the basic database offered up to 2030: 1 basic (level 3), 2 secondary under a decree the official course
        /// table keeps, 3 secondary not official, 4 vocational, 5 CEF, 6 articulated music (class 2). Curricula: course 1 has
        /// foreign languages (group 24, one inactive), course 2 secondary subjects of types 1, 2, 4 and 5 (CursoDisciplina).
        /// </summary>
        private static void Dados()
        {
            // The login fixture runs first; the student, class 1 and the user behind the default
            // token come from it, and the tables below are rebuilt on top of it.
            LoginTests.Dados();
            Program.Clear(BdItem.Mensagens, "NivelEnsino");
            // The rows below refer to subjects and courses by ids 1 to 6 in insertion order
            // (Português 1 … Francês 6), so they rely on these tables numbering from 1 again after
            // clearing.
            Program.Clear(BdItem.basico, "Disciplina", "Curso", "CursoDisciplina", "OfertaMatriculasElectronicas", "OfertaComplementar", "ClassificacaoSecundario");
            SQL.Execute(BdItem.basico, "INSERT INTO Disciplina (Designacao, Ordem) VALUES ('Português', 1), ('Inglês', 2), ('Alemão', 3), ('Geografia', 4), ('Música', 5), ('Francês', 6)");
            SQL.Execute(BdItem.Mensagens, "INSERT INTO NivelEnsino (Pk_NivelEnsino, Designacao, Codigo) VALUES (3, 'Básico', 'Basico'), (5, 'Secundário', 'Secundario')");
            // AnoLectivoFim bounds when a course is offered: CEF Cozinha ends in 2024, so it
            // appears for the 2023 query but not for the 2024 one, and getCursosCEF/2024 is empty.
            SQL.Execute(BdItem.basico, "INSERT INTO Curso (Nome, Fk_NivelEnsino, DecretoLei, CursoOficial, Vocacional, CEF, ArtisticoArticulado, AnoLectivoInicio, AnoLectivoFim, Ordem) VALUES " +
                "('Básico', 3, 'DL 55/2018', 1, false, false, false, 2000, 2030, 1), ('Ciências', 5, 'DL 139/2012', 1, false, false, false, 2000, 2030, 2), " +
                "('Humanidades', 5, '', 0, false, false, false, 2000, 2030, 3), ('Vocacional', 3, '', 0, true, false, false, 2000, 2030, 4), " +
                "('CEF Cozinha', 3, '', 0, false, true, false, 2000, 2024, 5), ('Música', 3, '', 0, false, false, true, 2000, 2030, 6)");
            // Gives each course an internal code derived from its id, e.g. course 1 gets 601 and
            // course 6 gets 606.
            SQL.Execute(BdItem.basico, "UPDATE Curso SET Codigo_Interno = Pk_Curso + 600");
            // A class of the articulated music course 6; the last test expects it as class 2,
            // reporting True, while class 1 reports False.
            SQL.Execute(BdItem.basico, "INSERT INTO Turma (Designacao, Fk_Ano, AnoLectivo, Fk_Curso) VALUES ('M', 5, 2024, 6)");
            // Course 1 has three group-24 rows, with Francês inactive, so disciplinasLEIIBasico/1
            // returns only Inglês and Alemão. Course 2's rows carry types 1, 2, 4 and 5, which
            // split it across the typed routes.
            SQL.Execute(BdItem.basico, "INSERT INTO CursoDisciplina (Fk_Curso, Fk_Disciplina, Fk_TipoDisciplina, Fk_GrupoOpcaoDisciplinar, Activo) VALUES (1, 2, 0, 24, true), " +
                "(1, 3, 0, 24, true), (1, 6, 0, 24, false), (1, 1, 0, 0, true), (2, 1, 1, 0, true), (2, 2, 2, 1, true), (2, 4, 4, 2, true), (2, 5, 5, 3, true)");
        }

        /// <summary>
        /// Parses the body as a JToken because the routes return arrays, single objects
        /// (cursoHabilitacaoAlunoSecundario) or a bare boolean
        /// (isensinoartisticoarticuladopelaturma).
        /// </summary>
        private static JToken Get(string rota, string token = null) => JToken.Parse(Program.Send("GET", "/api/curriculos/" + rota, token: token ?? DadosAplicacaoTests.TokenAna()).Body);

        /// <summary>
        /// Joins one field of each element with commas, so the assertions also check the order in
        /// which the route returns the items.
        /// </summary>
        private static string Nomes(JToken lista, string campo = "Nome") => string.Join(",", lista.Select(x => (string)x[campo]));

        [Fact]
        public void Curriculos_GiveTheNextYearsCoursesOfTheLevelTheGradeGoesTo()
        {
            Dados();
            // Grade 13 goes up to 14 (secondary); the official courses' names carry their decree.
            Assert.Equal("Ciências (DL 139/2012),Humanidades ()", Nomes(Get("2024/13")));
            // Grade 8 goes up to 9 (level 3); CEF Cozinha is offered up to 2024 only.
            Assert.Equal("Básico,CEF Cozinha,Música", Nomes(Get("2023/8")));
            // Asking in 2024 targets 2025, past CEF Cozinha's end year. The vocational course is
            // level 3 and in range but absent from both lists; it has its own route.
            Assert.Equal("Básico,Música", Nomes(Get("2024/8")));
            // Without a token the route answers 401 rather than an empty list.
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/curriculos/2024/8").Status);
        }

        [Fact]
        public void Disciplinas_OfACurriculum_ByTypeAndOnlyWhenTheSchoolShowsTheOptions()
        {
            Dados();
            Assert.Equal("Inglês,Alemão", Nomes(Get("disciplinasLEIIBasico/1"), "Disciplina"));
            // Each subject of course 2 is paired with its type id, as stored in CursoDisciplina.
            Assert.Equal("Português:1,Inglês:2,Geografia:4,Música:5", string.Join(",", Get("disciplinas/2").Select(d => $"{d["Disciplina"]}:{d["fk_tipodisciplina"]}")));
            // Empty while the school's consultation preferences do not turn on the secondary
            // options.
            Assert.Empty(Get("disciplinasLeGeral/2"));

            // Overwrites the stored preferences JSON; after this disciplinasLeGeral gives the
            // type-2 subject, disciplinasBienais the type-4 one and disciplinasAnuais the type-5
            // one, while type 1 (Português) is in none of them.
            SQL.Execute(BdItem.Mensagens, "UPDATE ModelPersistence SET Valor = @p0 WHERE Chave = 'PREFERENCIASCONSULTA'",
                "{\"AnoLetivosDisponiveis\":[{\"Ano\":2024,\"Tipo\":1}],\"MostrarOpcoesDisciplinasOpcionaisEnsinoSecundario\":true}");
            Assert.Equal("Inglês|Geografia|Música", string.Join("|", Nomes(Get("disciplinasLeGeral/2"), "Disciplina"), Nomes(Get("disciplinasBienais/2"), "Disciplina"),
                Nomes(Get("disciplinasAnuais/2"), "Disciplina")));
        }

        [Fact]
        public void OfertaBasico_IsTheSchoolsOfferOfTheNextYearsGrade()
        {
            Dados();
            // Offers for 2025: Geografia for grade 6, Música for grade 5, Alemão with grade 0,
            // Geografia again for course 2, and Português for 2024. Only the course-0 rows of 2025
            // are expected to count.
            SQL.Execute(BdItem.basico, "INSERT INTO OfertaMatriculasElectronicas (AnoLectivo, Fk_Curso, Fk_Disciplina, AnoEscolar) VALUES " +
                "(2025, 0, 4, 6), (2025, 0, 5, 5), (2025, 0, 3, 0), (2025, 2, 4, 0), (2024, 0, 1, 6)");
            // Only the active complementary row (Música) is expected; the inactive Francês row is
            // not.
            SQL.Execute(BdItem.basico, "INSERT INTO OfertaComplementar (AnoLectivo, AnoEscolar, Fk_Disciplina, Activo) VALUES (2025, 6, 5, true), (2025, 6, 6, false)");

            // Grade id 9 is the 5.º year; a student who passes goes on to the 6.º. Alemão is offered for every grade.
            Assert.Equal("Alemão,Geografia", Nomes(Get("OfertaEscolaBasico/2024/9/true"), "Disciplina"));
            // A student who does not pass stays in the 5.º year, so the grade-5 Música offer
            // replaces the grade-6 Geografia one.
            Assert.Equal("Alemão,Música", Nomes(Get("OfertaEscolaBasico/2024/9/false"), "Disciplina"));
            Assert.Equal("Música", Nomes(Get("OfertaComplementarBasico/2024/9"), "Disciplina"));
        }

        [Fact]
        public void CursoHabilitacaoAlunoSecundario_IsTheCourseOfTheMarks_ElseOfTheEnrolment()
        {
            Dados();
            // Moves class 1 into course 1, so the enrolment's course is Básico when no marks
            // apply.
            SQL.Execute(BdItem.basico, "UPDATE Turma SET Fk_Curso = 1 WHERE Pk_Turma = 1");
            // Marks under course 2 in 2023 and under course 3 in 2026. For 2024 the expected
            // course is Ciências, so the 2026 row does not win. For 2020 neither row applies and
            // the class's course is returned.
            SQL.Execute(BdItem.basico, "INSERT INTO ClassificacaoSecundario (Fk_Aluno, Fk_Curso, AnoLectivo, AnoEscolar, Fk_Disciplina, Nota) VALUES (1, 2, 2023, 10, 1, '14'), (1, 3, 2026, 10, 1, '12')");

            Assert.Equal("Ciências", (string)Get("cursoHabilitacaoAlunoSecundario/1/2024")["Nome"]);
            var matricula = Get("cursoHabilitacaoAlunoSecundario/1/2020");
            Assert.Equal("Básico|3", $"{matricula["Nome"]}|{matricula["FK_NivelEnsino"]}");
            // The token lists only student 1 in IdsAlunos, so asking for student 2 is refused.
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/curriculos/cursoHabilitacaoAlunoSecundario/2/2024", token: DadosAplicacaoTests.TokenAna()).Status);
        }

        [Fact]
        public void Cursos_OfEachKindStartingOrOfferedInTheNextYear()
        {
            Dados();
            // In the professional database, Informática starts in 2024 and Turismo in 2025. Asking
            // with 2024 returns only Turismo, the course starting in the next year.
            Program.Clear(BdItem.profissional, "Curso");
            SQL.Execute(BdItem.profissional, "INSERT INTO Curso (Designacao, AnoInicio, AnoFim) VALUES ('Informática', 2024, 2027), ('Turismo', 2025, 2028)");

            Assert.Equal("Turismo|Vocacional|CEF Cozinha", string.Join("|", Nomes(Get("getCursosProfissional/2024")), Nomes(Get("getCursosVocacional/2024")), Nomes(Get("getCursosCEF/2023"))));
            Assert.Empty(Get("getCursosCEF/2024"));
            // The route returns a bare boolean, which prints as True for class 2 (course 6) and
            // False for class 1.
            Assert.Equal("True|False", $"{Get("isensinoartisticoarticuladopelaturma/2")}|{Get("isensinoartisticoarticuladopelaturma/1")}");
        }
    }
}
