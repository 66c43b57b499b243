/*
 * Adds any missing visible view among applications 1 to 3 of one menu id and writes the full list
 * back through SetAllViews.
 */
using ConsultaAlunos.Models.Admin.Conf;
using InovarMais.Data;
using System;
using System.Linq;

namespace ConsultaAlunos.Models.Migrations.Menus
{
    class AddThreeVisibleViewsSetCMigration : IMigrateMenu
    {
        public int Version { get { return 23; } }

        public bool Run()
        {
            Admin.Conf.Menus service = new Admin.Conf.Menus();
            var allViews = service.GetViews(true);

            for (int i = 1; i <= 3; i++)
            {
                // Already present Ids are skipped one by one, so running twice leaves exactly
                // three entries for this menu.
                if (!allViews.Any(x => x.Id == $"C121D7D9::{i}"))
                {
                    allViews.Add(new Admin.Conf.Menus.View() { Id = $"C121D7D9::{i}", Visible = true });
                }
            }

            service.SetAllViews(allViews);
            return true;
        }
    }
}
