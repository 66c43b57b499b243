/*
 * Checks that the identification, header, enrolment and photo routes answer only for students the
 * caller's token covers. A guardian token reaches its one student by process number or by id, and
 * gets Unauthorized for the other seeded student. A student token needs no id at all for the
 * photo. Each test reseeds the shared database through LoginTests.Dados and signs in through
 * LoginTests.Token, so it depends on that seed's two students.
 */
using System.Linq;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>The student's identification and enrolments, for the students the token may see.</summary>
    [Collection("database")]
    public class IdentificacaoTests
    {
        [Fact]
        public void Identificacao_AnswersForTheGuardiansStudentOnly()
        {
            LoginTests.Dados();
            var token = LoginTests.Token("mae@ex.pt", "segredo2");

            var (status, body, _) = Program.Send("GET", "/api/aluno/identificacao/101", token: token);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("Ana Silva", (string)JObject.Parse(body)["Nome"]);
            // Process 102 is the second seeded student, who has no permission row for this
            // guardian, so the route refuses rather than returning an empty record.
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/aluno/identificacao/102", token: token).Status);

            var cabecalho = JArray.Parse(Program.Send("GET", "/api/aluno/identificacao/studentscabecalho", token: token).Body);
            Assert.Equal(new[] { "Ana Silva" }, cabecalho.Select(x => (string)x["Nome"]));
            // studentName takes the student id rather than the process number: id 1 maps back to
            // process 101.
            Assert.Equal(101, (int)JObject.Parse(Program.Send("GET", "/api/aluno/identificacao/studentName/1", token: token).Body)["Processo"]);
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/aluno/identificacao/studentName/2", token: token).Status);
        }

        [Fact]
        public void Matriculas_ListTheEnrolmentsOfTheStudentsProcess()
        {
            LoginTests.Dados();
            var token = LoginTests.Token("mae@ex.pt", "segredo2");

            var matricula = JArray.Parse(Program.Send("GET", "/api/aluno/matriculas/101", token: token).Body).Single();
            Assert.Equal(1, (int)matricula["MatriculaId"]);
            Assert.Equal("2024/2025", (string)matricula["AnoLectivoDescricao"]);
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/aluno/matriculas/102", token: token).Status);
        }

        [Fact]
        public void Pic_IsTheSignedInStudentsPhoto()
        {
            LoginTests.Dados();
            var token = LoginTests.Token("ana", "segredo1");

            // The route carries no id, so the photo is read for whichever student the token was
            // issued to.
            Assert.Equal("Bwg=", (string)JObject.Parse(Program.Send("GET", "/api/aluno/pic/", token: token).Body)["Photo"]);
        }
    }
}
