/*
 * Adds a hidden view (Visible = false) for application 2 of one menu id unless that exact Id is
 * already loaded, so a rerun adds nothing. The list is written back through SetAllViews either
 * way.
 */
using ConsultaAlunos.Models.Admin.Conf;
using InovarMais.Data;
using System;
using System.Linq;

namespace ConsultaAlunos.Models.Migrations.Menus
{
    class AddHiddenViewMigration : IMigrateMenu
    {
        public int Version { get { return 14; } }

        public bool Run()
        {
            Admin.Conf.Menus service = new Admin.Conf.Menus();
            var allViews = service.GetViews(true);


            if (!allViews.Any(x => x.Id == "8295371B::2"))
            {
                allViews.Add(new Admin.Conf.Menus.View() { Id = "8295371B::2", Visible = false });
            }
            service.SetAllViews(allViews);
            return true;
        }
    }
}
