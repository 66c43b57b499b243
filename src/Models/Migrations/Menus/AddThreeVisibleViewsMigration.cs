/*
 * Ensures visible views exist for applications 1 to 3 of one menu id, then gives the complete list
 * to SetAllViews.
 */
using ConsultaAlunos.Models.Admin.Conf;
using InovarMais.Data;
using System;
using System.Linq;

namespace ConsultaAlunos.Models.Migrations.Menus
{
    class AddThreeVisibleViewsMigration : IMigrateMenu
    {
        public int Version { get { return 15; } }

        public bool Run()
        {
            Admin.Conf.Menus service = new Admin.Conf.Menus();
            var allViews = service.GetViews(true);

            for (int i = 1; i <= 3; i++)
            {
                // Each Id is checked on its own: with only "::2" present, the loop appends the
                // entries for 1 and 3.
                if (!allViews.Any(x => x.Id == $"5C48E631::{i}"))
                {
                    allViews.Add(new Admin.Conf.Menus.View() { Id = $"5C48E631::{i}", Visible = true });
                }
            }

            service.SetAllViews(allViews);
            return true;
        }
    }
}
