/*
 * Drives the menu configuration endpoints over HTTP, with a student token and an admin token. Each
 * test first writes the views it asserts on through Views, the same helper the marks tests use to
 * show or hide the views their endpoints check. The class is in the "database" collection, so its
 * tests run one after another on a shared database and must leave no settings behind. The tests
 * check listing, fetching by id, saving, and refusing a missing or wrong token.
 */
using System.Collections.Generic;
using System.Linq;
using ConsultaAlunos.Controllers;
using ConsultaAlunos.Models.Admin.Conf;
using ConsultaAlunos.Models.Migrations.Menus;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ConsultaAlunos.Tests
{
    /// <summary>The menus a student sees and an admin sets (api/aluno|admin/conf/menus).</summary>
    [Collection("database")]
    public class MenusControllerTests
    {
        /// <summary>The default menus (seeded when none are stored), with these set as given.</summary>
        internal static void Views(params (string Id, bool Visible)[] views)
        {
            // GetViews(false) returns null when no views are stored yet. Deleting the version file
            // and running the migrations then seeds the defaults, as MenusTests checks, before the
            // given views are set.
            if (new Menus().GetViews(false) == null)
            {
                System.IO.File.Delete(System.IO.Path.Combine(new Models.FileManager.Storage().GetFolderPath(), "version.json"));
                new Runner().Run();
            }
            new Menus().SetViews(views.Select(v => new Menus.View { Id = v.Id, Visible = v.Visible }).ToList());
        }

        /// <summary>
        /// Builds an admin token directly through JWTCheck with the Administrador claim, not
        /// through the login endpoint. The admin routes answer Unauthorized to the student token,
        /// as the first test checks.
        /// </summary>
        internal static string Admin() => JWTCheck.CreateAccessToken(new LoginController.Auth { UserName = "admin", IsAdmin = true, IsValid = true, Claims = new[] { "Administrador" } });

        [Fact]
        public void Menus_ListTheStoredViews_AndHideExtraActivitiesUnlessTheSchoolUsesThem()
        {
            Views(("F8F6FAD7::1", false), ("C121D7D9::1", true));
            var token = DadosAplicacaoTests.TokenAna();
            // Deleting the CONFIGINOVARALUNOS row marks the school as not using extra activities.
            // The student list must then leave out every C121D7D9:: view, even the one just stored
            // as visible.
            SQL.Execute(BdItem.Mensagens, "DELETE FROM ModelPersistence WHERE Chave = 'CONFIGINOVARALUNOS'");

            var aluno = JArray.Parse(Program.Send("GET", "/api/aluno/conf/menus", token: token).Body);
            // A hidden view is still listed, with Visible false, so the student list filters by
            // the extra-activities setting and not by visibility.
            Assert.Contains(aluno, v => (string)v["Id"] == "F8F6FAD7::1" && !(bool)v["Visible"]);
            Assert.DoesNotContain(aluno, v => ((string)v["Id"]).StartsWith("C121D7D9::"));

            SQL.Execute(BdItem.Mensagens, "INSERT INTO ModelPersistence (Chave, Valor) VALUES ('CONFIGINOVARALUNOS', '{\"UsaAtividadesExtra\":true}')");
            var admin = JArray.Parse(Program.Send("GET", "/api/admin/conf/menus", token: Admin()).Body);
            // The setting is removed right after the admin call so that later tests on the shared
            // database don't see it.
            SQL.Execute(BdItem.Mensagens, "DELETE FROM ModelPersistence WHERE Chave = 'CONFIGINOVARALUNOS'");
            Assert.Contains(admin, v => (string)v["Id"] == "C121D7D9::1" && (bool)v["Visible"]);
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/aluno/conf/menus").Status);
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/admin/conf/menus", token: token).Status);
        }

        [Fact]
        public void Menu_IsTheViewOfThatId_OrAnEmptyView()
        {
            Views(("F8F6FAD7::2", true));
            var token = DadosAplicacaoTests.TokenAna();

            Assert.True((bool)JObject.Parse(Program.Send("GET", "/api/aluno/conf/menus/F8F6FAD7::2", token: token).Body)["Visible"]);
            Assert.True((bool)JObject.Parse(Program.Send("GET", "/api/admin/conf/menus/F8F6FAD7::2", token: Admin()).Body)["Visible"]);
            // An unknown id gives a view with a null Id and Visible false rather than an error
            // status.
            var nenhum = JObject.Parse(Program.Send("GET", "/api/aluno/conf/menus/XXXX::9", token: token).Body);
            Assert.Equal(JTokenType.Null, nenhum["Id"].Type);
            Assert.False((bool)nenhum["Visible"]);
        }

        [Fact]
        public void PostMenus_ReplacesTheViewsSentAndKeepsTheOthers()
        {
            Views(("F8F6FAD7::3", true), ("3A902E3E::3", true));
            // Only F8F6FAD7::3 is sent. The endpoint answers the literal body true, and
            // 3A902E3E::3, stored as visible, must keep its value.
            var (status, body, _) = Program.Send("POST", "/api/admin/conf/menus", "[{\"Id\":\"F8F6FAD7::3\",\"Visible\":false}]", Admin());

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("true", body);
            var views = new Menus().GetViews();
            Assert.False(views.Single(v => v.Id == "F8F6FAD7::3").Visible);
            Assert.True(views.Single(v => v.Id == "3A902E3E::3").Visible);
        }
    }
}
