/*
 * Checks that the menu migrations seed the default views into an emptied store, and that a second
 * run adds none again.
 */
using System.Linq;
using ConsultaAlunos.Models.Admin.Conf;
using ConsultaAlunos.Models.Migrations.Menus;
using InovarMais.Core.Shared;
using Xunit;

namespace ConsultaAlunos.Tests
{
    [Collection("database")]
    public class MenusTests
    {
        [Fact]
        public void MenuMigrations_SeedTheDefaultViewsOnce()
        {
            // The persistence table and the version file are removed so that the runner starts as
            // on a new install.
            Program.Clear(BdItem.Mensagens, "ModelPersistence");
            System.IO.File.Delete(System.IO.Path.Combine(new Models.FileManager.Storage().GetFolderPath(), "version.json"));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(new Nancy.DefaultRootPathProvider().GetRootPath(), "App_Data", "Public"));

            new Runner().Run();
            var views = new Menus().GetViews();
            // The second run must leave the number of views unchanged, so seeding happens once.
            new Runner().Run();

            Assert.Contains(views, v => v.Id == "EA1E6B70::1" && v.Visible);
            Assert.Equal(views.Count, new Menus().GetViews().Count);
        }
    }
}
