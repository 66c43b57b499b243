/*
 * Fills in visible views for applications 1, 2 and 3 of one menu id, adding only the Ids missing
 * from the loaded list, before SetAllViews gets the whole list.
 */
using ConsultaAlunos.Models.Admin.Conf;
using InovarMais.Data;
using System;
using System.Linq;

namespace ConsultaAlunos.Models.Migrations.Menus
{
    class AddThreeVisibleViewsSetBMigration : IMigrateMenu
    {
        public int Version { get { return 17; } }

        public bool Run()
        {
            Admin.Conf.Menus service = new Admin.Conf.Menus();
            var allViews = service.GetViews(true);

            for (int i = 1; i <= 3; i++)
            {
                // Existing entries keep their current Visible value, because only absent Ids are
                // created.
                if (!allViews.Any(x => x.Id == $"3211D075::{i}"))
                {
                    allViews.Add(new Admin.Conf.Menus.View() { Id = $"3211D075::{i}", Visible = true });
                }
            }

            service.SetAllViews(allViews);
            return true;
        }
    }
}
