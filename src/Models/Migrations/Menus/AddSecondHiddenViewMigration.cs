/*
 * Inserts a hidden view for application 2 of a menu id when the loaded views lack that Id. The
 * exact-Id check keeps repeat runs from adding a duplicate before SetAllViews receives the list.
 */
using ConsultaAlunos.Models.Admin.Conf;
using InovarMais.Data;
using System;
using System.Linq;

namespace ConsultaAlunos.Models.Migrations.Menus
{
    class AddSecondHiddenViewMigration : IMigrateMenu
    {
        public int Version { get { return 21; } }

        public bool Run()
        {
            Admin.Conf.Menus service = new Admin.Conf.Menus();
            var allViews = service.GetViews(true);


            if ( ! allViews.Any(x => x.Id == "BG933G61::2"))
            {
                allViews.Add(new Admin.Conf.Menus.View() { Id = "BG933G61::2", Visible = false });
            }
            service.SetAllViews(allViews);
            return true;
        }
    }
}
