/*
 * Tests sign-in through api/loginFU and the routes a guardian uses afterwards, all against a
 * database that Dados wipes and reseeds. Dados is the shared seed that the other test classes call
 * too: two students with one enrolment each in one class, one student credential, a guardian
 * account allowed to see student 1, and an admin with the Administrador role. Login base64-encodes
 * the user name, the password and a fixed session id, and Token pulls out the token that later
 * requests carry. The school years the portal offers live in a preferences row written by Anos,
 * which a test can rewrite to hide enrolments.
 */
using System;
using System.Linq;
using System.Text;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;
using Senhas = InovarServices.Senhas;

namespace ConsultaAlunos.Tests
{
    /// <summary>Sign-in through api/loginFU for a student, a guardian and an admin, and the routes a signed-in guardian uses.</summary>
    [Collection("database")]
    public class LoginTests
    {
        /// <summary>
        /// Students 1 (Ana, process 101, sign-in "ana") and 2 (Rui, process 102), each enrolled in class 1 of 2024, the year the
        /// portal shows; Ana's guardian "mae@ex.pt" and the admin "admin".
        /// </summary>
        internal static void Dados()
        {
            // Every table the tests read is emptied across the three databases, so counts and ids
            // start from the seed below.
            Program.Clear(BdItem.Mensagens, "IdentAluno", "CredencialAluno", "TentativasFalhadas", "LoginSuspeito", "LogAcessoConsulta",
                "RegistoFalhaEntradaConsulta", "SessaoAlunos", "RGPD_Log", "RGPD_LogEntidade");
            Program.Clear(BdItem.utilizadores, "Utilizadores", "PermissoesAlunos", "MembershipUsers", "UsersInRoles", "RGPD_Log", "RGPD_LogEntidade");
            Program.Clear(BdItem.basico, "Turma", "Matricula", "Falta", "AtividadeExtraFalta");
            // Student 1 gets a photo, an NFiscal and a Bi that later tests read back. Student 2
            // has zeros and no photo.
            SQL.Execute(BdItem.Mensagens, "INSERT INTO IdentAluno (NumeroProcesso, Nome, Nascimento, NFiscal, Bi, Fotografia) VALUES (101, 'Ana Silva', '2010-05-01', 123456789, 1234567, @p0), (102, 'Rui Costa', '2010-01-01', 0, 0, NULL)", new byte[] { 7, 8 });
            // Only student 1 has a credential, and its password is stored through Senhas.Hash so
            // the sign-in route can check it.
            SQL.Execute(BdItem.Mensagens, "INSERT INTO CredencialAluno (Fk_IdentAluno, Login, Password) VALUES (1, 'ana', @p0)", Senhas.Hash("segredo1"));
            Anos(2024);
            SQL.Execute(BdItem.utilizadores, "INSERT INTO Utilizadores (Email, Password) VALUES ('mae@ex.pt', @p0)", Senhas.Hash("segredo2"));
            // The permission marks the guardian as EE with leave to justify absences, and the
            // picker reports it as IsEE.
            SQL.Execute(BdItem.utilizadores, "INSERT INTO PermissoesAlunos (Fk_Utilizador, Fk_IdentAluno, Parentesco, IsEE, PodeJustificarFaltas) VALUES (1, 1, 'Mãe', true, true)");
            SQL.Execute(BdItem.utilizadores, "INSERT INTO MembershipUsers (UserName, Password) VALUES ('admin', @p0)", Senhas.Hash("segredo3"));
            SQL.Execute(BdItem.utilizadores, "INSERT INTO UsersInRoles (UserName, RoleName) VALUES ('admin', 'Administrador')");
            // Class A of year 8 is what the student's sign-in reports as the class '8º A'.
            SQL.Execute(BdItem.basico, "INSERT INTO Turma (Designacao, Fk_Ano, AnoLectivo) VALUES ('A', 8, 2024)");
            SQL.Execute(BdItem.basico, "INSERT INTO Matricula (Fk_Aluno, Fk_Turma, AnoLectivo, DataMatricula) VALUES (1, 1, 2024, now()), (2, 1, 2024, now())");
            // Three absences in all: two for enrolment 1, one of them justified, and one for
            // enrolment 2.
            SQL.Execute(BdItem.basico, "INSERT INTO Falta (Fk_Matricula, Data, Justificada) VALUES (1, now(), false), (1, now(), true), (2, now(), false)");
        }

        /// <summary>The school year the portal's preferences make available for regular teaching.</summary>
        internal static void Anos(int ano) => SQL.Execute(BdItem.Mensagens,
            "INSERT INTO ModelPersistence (Chave, Valor) VALUES ('PREFERENCIASCONSULTA', @p0) ON CONFLICT (Chave) DO UPDATE SET Valor = EXCLUDED.Valor",
            "{\"AnoLetivosDisponiveis\":[{\"Ano\":" + ano + ",\"Tipo\":1}]}");

        /// <summary>
        /// Returns status and body only, dropping Program.Send's third element.
        /// </summary>
        internal static (HttpStatusCode Status, string Body) Login(string user, string pass)
        {
            // The route takes each field base64-encoded from its UTF-8 bytes.
            string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
            var (status, body, _) = Program.Send("POST", "/api/loginFU", new JObject { ["username"] = B64(user), ["password"] = B64(pass), ["sessionId"] = B64("sessao-1") }.ToString());
            return (status, body);
        }

        internal static string Token(string user, string pass) => (string)JObject.Parse(Login(user, pass).Body)["token"];

        [Fact]
        public void Student_SignsInWithTheProcessCredentials()
        {
            Dados();
            var (status, body) = Login("ana", "segredo1");

            Assert.Equal(HttpStatusCode.OK, status);
            var auth = JObject.Parse(body);
            Assert.NotEmpty((string)auth["token"]);
            Assert.Equal(1, (int)auth["AlunoId"]);
            Assert.Equal("Ana Silva", (string)auth["Aluno"]["Nome"]);
            Assert.Equal("8º A", (string)auth["Matriculas"][0]["Turma"]);
            // Each successful student sign-in is expected to write one LogAcessoConsulta row with
            // the Login action.
            Assert.Equal(1L, SQL.Scalar(BdItem.Mensagens, "SELECT count(*) FROM LogAcessoConsulta WHERE Accao = 'Login' AND Fk_IdentAluno = 1"));
        }

        [Fact]
        public void Guardian_SignsInWithTheStudentsEnrolledInAnAvailableYear()
        {
            Dados();
            var (status, body) = Login("mae@ex.pt", "segredo2");

            Assert.Equal(HttpStatusCode.OK, status);
            var auth = JObject.Parse(body);
            Assert.True((bool)auth["IsAcesso"]);
            // Only student 1 appears, since the guardian has permission for that student alone.
            Assert.Equal(new[] { 1 }, auth["IdsAlunos"].Select(x => (int)x));

            // Moving the offered year to one with no enrolments leaves the guardian with no
            // students, even though the permission row remains.
            Anos(2023);
            Assert.Empty(JObject.Parse(Login("mae@ex.pt", "segredo2").Body)["IdsAlunos"]);
        }

        [Fact]
        public void Admin_SignsInWithTheAdministratorRole()
        {
            Dados();
            var (status, body) = Login("admin", "segredo3");

            Assert.Equal(HttpStatusCode.OK, status);
            var auth = JObject.Parse(body);
            Assert.True((bool)auth["IsAdmin"]);
            Assert.Contains("Administrador", auth["Claims"].Select(x => (string)x));
        }

        [Fact]
        public void WrongPassword_IsRefusedAndCounted()
        {
            Dados();
            Assert.Equal(HttpStatusCode.Unauthorized, Login("ana", "errada").Status);

            // One failed attempt is counted, and the failure is recorded together with the session
            // id that Login sent.
            Assert.Equal(1, SQL.Scalar(BdItem.Mensagens, "SELECT Tentativas FROM TentativasFalhadas WHERE Login = 'ana'"));
            Assert.Equal("sessao-1", SQL.Scalar(BdItem.Mensagens, "SELECT Sessao FROM RegistoFalhaEntradaConsulta"));

            // An empty password is refused before any check, and counts nothing.
            Assert.Equal(HttpStatusCode.Unauthorized, Login("ana", " ").Status);
            Assert.Equal(1, SQL.Scalar(BdItem.Mensagens, "SELECT Tentativas FROM TentativasFalhadas WHERE Login = 'ana'"));
        }

        [Fact]
        public void TooManyFailures_BlockEvenTheRightPassword()
        {
            Dados();
            // Five failed attempts are enough for the account to be blocked, so the correct
            // password that follows is refused.
            for (int i = 0; i < 5; i++) Login("ana", "errada");

            var (status, body) = Login("ana", "segredo1");

            Assert.Equal(HttpStatusCode.Unauthorized, status);
            // The body is checked for 'bloqueada', which shows the refusal comes from the block
            // and not from the password.
            Assert.Contains("bloqueada", body);
        }

        [Fact]
        public void StudentPicker_ListsAndPicksOnlyTheGuardiansStudents()
        {
            Dados();
            var token = Token("mae@ex.pt", "segredo2");

            var (status, body, _) = Program.Send("GET", "/api/studentPicker/", token: token);
            Assert.Equal(HttpStatusCode.OK, status);
            var aluno = JArray.Parse(body).Single();
            Assert.Equal("101", (string)aluno["processo"]);
            // The totals come from enrolment 1's absences: two in all, one of them unjustified.
            // Enrolment 2's absence belongs to the other student.
            Assert.Equal(2, (int)aluno["TotalFaltas"]);
            Assert.Equal(1, (int)aluno["TotalInjustificadas"]);
            Assert.True((bool)aluno["IsEE"]);

            Assert.Equal("Ana Silva", (string)JObject.Parse(Program.Send("GET", "/api/studentPicked/1", token: token).Body)["Aluno"]["Nome"]);
            // Student 2 is outside the token's students, so picking that student is refused.
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/studentPicked/2", token: token).Status);
        }

        [Fact]
        public void RefreshAlunos_ReadsTheAccountsStudentsAgain()
        {
            Dados();
            var token = Token("mae@ex.pt", "segredo2");
            // The new permission is seen only after refreshAlunos, whose answer carries the
            // student ids and a token that is then used to reach student 2.
            SQL.Execute(BdItem.utilizadores, "INSERT INTO PermissoesAlunos (Fk_Utilizador, Fk_IdentAluno, Parentesco) VALUES (1, 2, 'Tia')");

            var user = JObject.Parse(Program.Send("GET", "/api/refreshAlunos/", token: token).Body);

            // OrderBy makes the check independent of the order in which the ids come back.
            Assert.Equal(new[] { 1, 2 }, user["IdsAlunos"].Select(x => (int)x).OrderBy(x => x));
            Assert.Equal(HttpStatusCode.OK, Program.Send("GET", "/api/studentPicked/2", token: (string)user["token"]).Status);
        }

        [Fact]
        public void Rgpd_Registar_LogsTheListedViewsOfAnAllowedEnrolment()
        {
            Dados();
            var token = Token("mae@ex.pt", "segredo2");

            // Both calls answer true, yet the log is expected to hold a single row, so only one of
            // them is written.
            Assert.Equal("true", Program.Send("POST", "/api/rgpd/registar", "{\"MatriculaId\":1,\"Menu\":\"/caracterizacao\"}", token).Body);
            Assert.Equal("true", Program.Send("POST", "/api/rgpd/registar", "{\"MatriculaId\":1,\"Menu\":\"/Caracterizacao\"}", token).Body);
            // Enrolment 2 is not the guardian's, so registering a view of it is refused.
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("POST", "/api/rgpd/registar", "{\"MatriculaId\":2,\"Menu\":\"/caracterizacao\"}", token).Status);

            Assert.Equal("Questionários-Caracterização", SQL.Scalar(BdItem.utilizadores, "SELECT string_agg(Vista, ',') FROM RGPD_Log"));
            // Each log row has one entity row for the student and one flagged Operador for the
            // signed-in guardian, and the join pairs them.
            Assert.Equal("Ana Silva|101|mae@ex.pt", SQL.Scalar(BdItem.utilizadores,
                "SELECT a.Nome || '|' || a.Identificador || '|' || o.Identificador FROM RGPD_LogEntidade a JOIN RGPD_LogEntidade o ON o.Fk_RGPD_Log = a.Fk_RGPD_Log AND o.Operador WHERE NOT a.Operador"));
        }

        [Fact]
        public void LogRgpd_SimulatingAStudentIsLogged()
        {
            Dados();
            var token = Token("admin", "segredo3");

            // The admin simulating the student with process 101 is itself logged, and the route
            // answers true.
            Assert.Equal("true", Program.Send("GET", "/api/log/101", token: token).Body);

            Assert.Equal("SimularAluno", SQL.Scalar(BdItem.Mensagens, "SELECT Vista FROM RGPD_Log"));
            // The simulated student's name, NFiscal and Bi, as seeded, are copied into the entity
            // row.
            Assert.Equal("Ana Silva|123456789|1234567", SQL.Scalar(BdItem.Mensagens, "SELECT Nome || '|' || NIF || '|' || BI FROM RGPD_LogEntidade WHERE NOT Operador"));
        }
    }
}
