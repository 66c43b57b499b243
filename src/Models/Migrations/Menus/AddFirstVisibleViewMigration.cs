/*
 * Adds a visible view for application 1 of one menu id only when no loaded view has that exact Id,
 * then hands the list to SetAllViews even if nothing was added.
 */
using ConsultaAlunos.Models.Admin.Conf;
using InovarMais.Data;
using System;
using System.Linq;

namespace ConsultaAlunos.Models.Migrations.Menus
{
    class AddFirstVisibleViewMigration : IMigrateMenu
    {
        public int Version { get { return 22; } }

        public bool Run()
        {
            Admin.Conf.Menus service = new Admin.Conf.Menus();
            var allViews = service.GetViews(true);


            if (!allViews.Any(x => x.Id == "5011D075::1"))
            {
                allViews.Add(new Admin.Conf.Menus.View() { Id = "5011D075::1", Visible = true });
            }
            service.SetAllViews(allViews);

            return true;
        }
    }
}
