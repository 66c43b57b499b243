/*
 * Drives the admin's configuration routes over HTTP with Program.Send and checks each posted
 * setting against a later GET, a student's sign-in or a direct SQL query. Each test starts from
 * Admin(), then clears and refills the tables it reads with Program.Clear and SQL.Execute. Those
 * tables are shared, so the class sits in the xUnit "database" collection, whose tests run one at
 * a time. Three tests also check that a student's token, or none at all, gets Unauthorized.
 */
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>The admin's configuration routes (api/admin/conf/...): what is posted is what the next GET shows.</summary>
    [Collection("database")]
    public class AdminConfTests
    {
        /// <summary>LoginTests.Dados, school years 2023 (active) and 2024 in the Ident and vocational databases; the admin's token.</summary>
        private static string Admin()
        {
            LoginTests.Dados();
            foreach (var bd in new[] { BdItem.Mensagens, BdItem.profissional })
            {
                Program.Clear(bd, "AnoLectivo");
                SQL.Execute(bd, "INSERT INTO AnoLectivo (Ano, AnoLectivo, Activo) VALUES (2023, '2023/2024', true), (2024, '2024/2025', false)");
            }
            return LoginTests.Token("admin", "segredo3");
        }

        private static JToken Get(string path, string token) => JToken.Parse(Program.Send("GET", path, token: token).Body);

        [Fact]
        public void AnosLectivos_PostedYearsAreWhatTheGetAndTheSignInShow_AndOtherTypesStay()
        {
            var admin = Admin();
            const string Regular = "/api/admin/conf/anosLectivos/regular";
            // The stored preferences list only 2023, and the next assertion pins that ana's
            // sign-in then has no enrolments, so the single 2024 enrolment checked later can come
            // only from this test's post.
            SQL.Execute(BdItem.Mensagens, "UPDATE ModelPersistence SET Valor = '{\"AnoLetivosDisponiveis\":[{\"Ano\":2023,\"Tipo\":2}]}' WHERE Chave = 'PREFERENCIASCONSULTA'");
            Assert.Empty(JObject.Parse(LoginTests.Login("ana", "segredo1").Body)["Matriculas"]);

            Assert.Equal("true", Program.Send("POST", Regular, "[{\"AnoLectivo\":2024,\"Disponivel\":true},{\"AnoLectivo\":2023,\"Disponivel\":false}]", admin).Body);

            // The GET keeps the posted order and adds Extenso from the AnoLectivo column, so 2024
            // gets "2024/2025". Formatting.None gives the compact text the expected string is
            // written in.
            Assert.Equal("[{\"AnoLectivo\":2024,\"Disponivel\":true,\"Extenso\":\"2024/2025\"},{\"AnoLectivo\":2023,\"Disponivel\":false,\"Extenso\":\"2023/2024\"}]",
                Get(Regular, admin).ToString(Newtonsoft.Json.Formatting.None));
            Assert.True((bool)SQL.Scalar(BdItem.Mensagens, "SELECT DisponivelConsulta FROM AnoLectivo WHERE Ano = 2024"));
            Assert.Equal(2024, (int)JObject.Parse(LoginTests.Login("ana", "segredo1").Body)["Matriculas"].Single()["AnoLectivo"]);
            // Posting the regular list leaves the vocational list's second entry available, the
            // "other types stay" part of the test name.
            Assert.True((bool)Get("/api/admin/conf/anosLectivos/profissional", admin)[1]["Disponivel"]);
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", Regular, token: DadosAplicacaoTests.TokenAna()).Status);
        }

        [Fact]
        public void Comparacoes_AndReunioes_PostedSettingsAreRead()
        {
            var admin = Admin();
            var ana = DadosAplicacaoTests.TokenAna();

            Program.Send("POST", "/api/admin/conf/comparacoes", "{\"OcultaComparacoes\":true}", admin);
            // The admin writes through the admin route and the student reads the same flag through
            // the student route.
            Assert.True((bool)Get("/api/aluno/conf/comparacoes", ana)["OcultaComparacoes"]);
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("POST", "/api/admin/conf/comparacoes", "{\"OcultaComparacoes\":false}", ana).Status);

            Program.Send("POST", "/api/admin/conf/reunioes", "{\"DivulgarEncEdcInscritos\":false,\"MostrarReunioesParaAlunosNotificados\":true}", admin);
            // JToken.EqualityComparer compares the whole object deeply, so an extra, missing or
            // differently valued property fails.
            Assert.Equal(new JObject { ["DivulgarEncEdcInscritos"] = false, ["MostrarReunioesParaAlunosNotificados"] = true },
                Get("/api/admin/conf/reunioes", admin), JToken.EqualityComparer);
        }

        [Fact]
        public void EndPoints_SaveTheValidAddressesWithANewKey_AndListTheInvalidOnes()
        {
            var admin = Admin();
            Program.Clear(BdItem.Mensagens, "LigacaoAutomatica");

            // The first address is complete and asks for the GERACHAVE key. The second has no
            // scheme, so it should appear in the warning and be missing from the stored list.
            var resposta = JObject.Parse(Program.Send("POST", "/api/admin/conf/endpoints",
                "{\"lEnderecos\":[{\"AppId\":2,\"URL\":\"http://127.0.0.1:8092/\",\"Chave\":\"GERACHAVE\"},{\"AppId\":3,\"URL\":\"127.0.0.1 sem esquema\",\"Chave\":\"k\"}]}", admin).Body);

            Assert.Contains("127.0.0.1 sem esquema", (string)resposta["Aviso"]);
            var enderecos = Get("/api/admin/conf/endpoints/urls", admin)["lEnderecos"];
            // The table is cleared right after the read and before the assertions, so it is empty
            // for later tests even when an assertion fails.
            Program.Clear(BdItem.Mensagens, "LigacaoAutomatica");
            var paa = enderecos.Single(e => (int)e["AppId"] == 2);
            Assert.Equal("http://127.0.0.1:8092/", (string)paa["URL"]);
            // A Guid in its default text form is 36 characters of lowercase hex and dashes, so
            // matching this pattern shows that the GERACHAVE request got a generated key.
            Assert.Matches("^[0-9a-f-]{36}$", (string)paa["Chave"]);
            Assert.DoesNotContain(enderecos, e => (string)e["URL"] == "127.0.0.1 sem esquema");
            // AppId 1 is listed even though the table was just emptied and no address for it was
            // posted.
            Assert.Contains(enderecos, e => (int)e["AppId"] == 1);

            Assert.Equal("Dados gravados com sucesso.", (string)JObject.Parse(Program.Send("POST", "/api/admin/conf/endpoints", "{\"lEnderecos\":[]}", admin).Body)["Aviso"]);
        }

        [Fact]
        public void Ofertas_ThePostedSubjectsAreOfferedForTheYearAfterTheActiveOne()
        {
            var admin = Admin();
            const string Ofertas = "/api/admin/conf/matriculasElectronicas/ofertas/";
            // The inserts below refer to rows by ids 1, 2 and 3 in insertion order, so these
            // tables must start empty with ids counting from 1.
            Program.Clear(BdItem.basico, "Disciplina", "Curso", "CursoDisciplina", "OfertaMatriculasElectronicas");
            Program.Clear(BdItem.Mensagens, "NivelEnsino");
            SQL.Execute(BdItem.basico, "INSERT INTO Disciplina (Designacao) VALUES ('Português'), ('Francês'), ('Geometria Descritiva A')");
            SQL.Execute(BdItem.Mensagens, "INSERT INTO NivelEnsino (Codigo) VALUES ('Secundario'), ('TerceiroCiclo')");
            SQL.Execute(BdItem.basico, "INSERT INTO Curso (Nome, Fk_NivelEnsino, AnoLectivoInicio, AnoLectivoFim) VALUES ('Ciências', 1, 2020, 0), ('Básico', 2, 2020, 0), ('Antigo', 1, 2010, 2015)");
            SQL.Execute(BdItem.basico, "INSERT INTO CursoDisciplina (Fk_Curso, Fk_Disciplina, Fk_TipoDisciplina) VALUES (1, 1, 1), (1, 2, 2), (1, 3, 5)");

            Assert.Equal("2024/2025", (string)Get(Ofertas + "anoLectivo", admin));
            Program.Send("POST", Ofertas + "basico", "[{\"IdDisciplina\":2,\"Oferta\":true},{\"IdDisciplina\":1,\"Oferta\":false}]", admin);
            Assert.Equal(new[] { "Francês" }, Get(Ofertas + "basico", admin).Where(x => (bool)x["Oferta"]).Select(x => (string)x["Disciplina"]));

            // Only Ciências is listed. Básico sits at the second level, and Antigo, at this level,
            // ended in 2015.
            Assert.Equal("Ciências", (string)Get(Ofertas + "secundario/cursos", admin).Single()["Nome"]);
            Program.Send("POST", Ofertas + "secundario", "[{\"IdCurso\":1,\"IdDisciplina\":3,\"Oferta\":true},{\"IdCurso\":1,\"IdDisciplina\":2,\"Oferta\":false}]", admin);
            var oferta = Get(Ofertas + "secundario/1", admin);
            // Course 1 links subjects 1, 2 and 3 with types 1, 2 and 5. Its list shows Francês and
            // Geometria Descritiva A with the flags just posted, and Português does not appear.
            Assert.Equal(new[] { "Francês:False", "Geometria Descritiva A:True" }, oferta["Disciplinas"].Select(x => x["Disciplina"] + ":" + x["Oferta"]));
            Assert.Equal(new[] { "2,9", "5" }, oferta["Grupos"].Select(x => (string)x["TiposDisciplinas"]));
            // count(*) is bigint in PostgreSQL and comes back as a boxed long, so the expected
            // value has to be 2L for Assert.Equal to match. Four entries were posted over the two
            // routes, and two rows for 2024 are in the table.
            Assert.Equal(2L, SQL.Scalar(BdItem.basico, "SELECT count(*) FROM OfertaMatriculasElectronicas WHERE AnoLectivo = 2024"));
        }

        [Fact]
        public void Epocas_PostedPeriodsAndOptionsAreRead()
        {
            var admin = Admin();
            Program.Clear(BdItem.Mensagens, "DatasMatriculasElectronicas");
            const string Epocas = "/api/admin/conf/matriculasElectronicas/epocas";

            Program.Send("POST", Epocas, "{\"MostraEmailDT\":true,\"Epocas\":[{\"AnoCurricular\":\"5\",\"Inicio\":\"2024-06-01\",\"Fim\":\"2024-07-15\",\"FimAvaliacoes\":\"\"}]}", admin);

            var epoca = Get(Epocas, admin);
            Assert.True((bool)epoca["MostraEmailDT"]);
            // The period's values are joined in property order, and the empty FimAvaliacoes gives
            // the trailing bar.
            Assert.Equal("5|2024-06-01|2024-07-15|", string.Join("|", epoca["Epocas"].Single().Select(p => (string)((JProperty)p).Value)));
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("POST", Epocas, "{}").Status);
        }
    }
}
