/*
 * Checks the settings endpoints: whether a year is the newest available one, a class's active
 * period and semester flag, and a class's organisation type and main periods. Semestres seeds a
 * semester organisation, puts it in the classes' DadosExtra and switches the school to semesters
 * from 2024. It then runs the test body with Ana's token and switches semesters off again even if
 * the body fails.
 */
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>The class and school-year settings the portal reads: api/config and api/turmas/config.</summary>
    [Collection("database")]
    public class ConfigTests
    {
        [Fact]
        public void UltimoAno_IsTheNewestAvailableYear_AndNoneAvailableIsAnError()
        {
            LoginTests.Dados();
            // Regular years are 2023 and 2024; the vocational database has only 2024.
            Program.Clear(BdItem.Mensagens, "AnoLectivo");
            Program.Clear(BdItem.profissional, "AnoLectivo");
            SQL.Execute(BdItem.Mensagens, "INSERT INTO AnoLectivo (Ano) VALUES (2023), (2024)");
            SQL.Execute(BdItem.profissional, "INSERT INTO AnoLectivo (Ano) VALUES (2024)");
            var token = DadosAplicacaoTests.TokenAna();

            // True only for the newest regular year, 2024.
            Assert.Equal("true", Program.Send("GET", "/api/config/ultimoano/regular/2024", token: token).Body);
            Assert.Equal("false", Program.Send("GET", "/api/config/ultimoano/regular/2023", token: token).Body);
            // Even with a vocational 2024 row present, the request answers 400, with the error
            // text in its body.
            var (status, body, _) = Program.Send("GET", "/api/config/ultimoano/profissional/2024", token: token);
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Contains("no matching element", body);
        }

        /// <summary>
        /// Class 1 (2024) follows organisation 1 (semesters: two of them, and an interim of the first), class 2 is of 2023; the school
        /// works in semesters from 2024. Run then puts the school back on terms.
        /// </summary>
        private static void Semestres(System.Action<string> run)
        {
            LoginTests.Dados();
            Program.Clear(BdItem.Mensagens, "Organizacao", "OrganizacaoPeriodo");
            SQL.Execute(BdItem.Mensagens, "INSERT INTO Organizacao (Designacao, Tipo) VALUES ('Semestres', 2)");
            // The first semester runs from 30 days ago to 60 days on, so it is the current one;
            // the second follows it. PeriodoClassico 1 and 3 are the numbers the endpoints report
            // for them.
            SQL.Execute(BdItem.Mensagens, "INSERT INTO OrganizacaoPeriodo (Fk_Organizacao, Designacao, Inicio, Fim, PeriodoClassico, Intercalar, IdOrganizacaoPeriodoBase) VALUES " +
                "(1, '1.º Semestre', now() - interval '30 days', now() + interval '60 days', 1, false, 0), (1, '2.º Semestre', now() + interval '61 days', now() + interval '200 days', 3, false, 0)");
            // Builds a period entry; an entry with a base id counts as an interim of that base
            // period.
            JObject Periodo(int id, string nome, int classico, int baseId) =>
                new JObject { ["Id"] = id, ["Designacao"] = nome, ["Fim"] = "2024-11-15", ["PeriodoClassico"] = classico, ["Intercalar"] = baseId > 0, ["IdOrganizacaoPeriodoBase"] = baseId };
            var periodos = new JArray(Periodo(1, "1.º Semestre", 1, 0), Periodo(2, "2.º Semestre", 3, 0), Periodo(3, "Intercalar", 1, 1));
            // Class 2, of 2023, gets the same organisation below, so only the year sets it apart
            // from class 1.
            SQL.Execute(BdItem.basico, "INSERT INTO Turma (Designacao, Fk_Ano, AnoLectivo) VALUES ('B', 7, 2023)");
            SQL.Execute(BdItem.basico, "UPDATE Turma SET DadosExtra = @p0 WHERE Pk_Turma IN (1, 2)",
                new JObject { ["ConfigMomentosAvTurma"] = new JObject { ["IdOrganizacao"] = 1, ["Periodos"] = periodos } }.ToString());
            // Adds school row 1 only when it is missing, so the UPDATE below has a row to change.
            if ((long)SQL.Scalar(BdItem.Mensagens, "SELECT count(*) FROM Escola WHERE Pk_Escola = 1") == 0) SQL.Execute(BdItem.Mensagens, "INSERT INTO Escola (Pk_Escola) VALUES (1)");
            SQL.Execute(BdItem.Mensagens, "UPDATE Escola SET UsaSemestres = true, AnoInicialSemestres = 2024 WHERE Pk_Escola = 1");
            try { run(DadosAplicacaoTests.TokenAna()); }
            finally { SQL.Execute(BdItem.Mensagens, "UPDATE Escola SET UsaSemestres = false WHERE Pk_Escola = 1"); }
        }

        [Fact]
        public void Config_OfAClassInSemestersHasTheActiveSemester()
        {
            Semestres(token =>
            {
                // Class 1 is of 2024, within the semester years, and its active period is 1, the
                // first semester.
                Assert.Equal(new JObject { ["Periodo"] = 1, ["PDAsPriCicloPorDisciplina"] = false, ["UsaSemestres"] = true },
                    JObject.Parse(Program.Send("GET", "/api/config/1/1", token: token).Body), JToken.EqualityComparer);
                // Class 2 is of 2023, before AnoInicialSemestres, so it reports no semesters
                // despite having the same DadosExtra.
                Assert.False((bool)JObject.Parse(Program.Send("GET", "/api/config/2/1", token: token).Body)["UsaSemestres"]);
            });
        }

        [Fact]
        public void TurmasConfig_GiveTheClassesSemesters_OrTheThreeTerms()
        {
            Semestres(token =>
            {
                string Get(string path) => Program.Send("GET", "/api/turmas/config/" + path, token: token).Body;
                string Periodos(string path) => string.Join("|", JArray.Parse(Get("periodosPrincipais/" + path)).Select(p => p["numPeriodo"] + ":" + p["Designacao"]));

                // Organisation type is 2 for class 1, in semesters, and 1 for class 2, on terms.
                Assert.Equal("2", Get("tipoOrganizacao/1"));
                Assert.Equal("1", Get("tipoOrganizacao/2"));
                // Main periods are numbered by PeriodoClassico, giving 1 and 3. With the interim
                // flag on, only the interim of period 1 is listed, named after its base.
                Assert.Equal("1:1.º Semestre|3:2.º Semestre", Periodos("1/false/1"));
                Assert.Equal("1:1.ª Intercalar (1.º Semestre)", Periodos("1/true/1"));
                // Class 2 gets the three standard terms.
                Assert.Equal("1:1.º Período|2:2.º Período|3:3.º Período", Periodos("2/false/1"));

                // A class of a semester year with no organisation of its own keeps the three terms.
                SQL.Execute(BdItem.basico, "UPDATE Turma SET DadosExtra = NULL WHERE Pk_Turma = 1");
                Assert.Equal("1", Get("tipoOrganizacao/1"));
                // The interim flag then names each of the three terms as an interim.
                Assert.Equal("1:1.º Período Intercalar|2:2.º Período Intercalar|3:3.º Período Intercalar", Periodos("1/true/1"));
                // Without a token the request is refused.
                Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/turmas/config/tipoOrganizacao/1").Status);
            });
        }
    }
}
