/*
 * Adds visible views for applications 1 and 2 of one menu id where absent, then passes every
 * loaded view plus the new ones to SetAllViews.
 */
using ConsultaAlunos.Models.Admin.Conf;
using InovarMais.Data;
using System;
using System.Linq;

namespace ConsultaAlunos.Models.Migrations.Menus
{
    class AddTwoVisibleViewsMigration : IMigrateMenu
    {
        public int Version { get { return 24; } }

        public bool Run()
        {
            Admin.Conf.Menus service = new Admin.Conf.Menus();
            var allViews = service.GetViews(true);

            for (int i = 1; i <= 2; i++)
            {
                // If both Ids already exist, the list reaches SetAllViews unchanged.
                if (!allViews.Any(x => x.Id == $"D9A7C2CC::{i}"))
                {
                    allViews.Add(new Admin.Conf.Menus.View() { Id = $"D9A7C2CC::{i}", Visible = true });
                }
            }

            service.SetAllViews(allViews);
            return true;
        }
    }
}
