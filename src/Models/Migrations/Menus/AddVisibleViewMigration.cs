/*
 * Appends one visible view for application 2 of a menu id without looking for an existing entry,
 * then writes the full list back through SetAllViews.
 */
using ConsultaAlunos.Models.Admin.Conf;
using InovarMais.Data;
using System;

namespace ConsultaAlunos.Models.Migrations.Menus
{
    class AddVisibleViewMigration : IMigrateMenu
    {
        public int Version { get { return 20; } }

        public bool Run()
        {
            Admin.Conf.Menus service = new Admin.Conf.Menus();
            var allViews = service.GetViews(true);

            allViews.Add(new Admin.Conf.Menus.View { Id = "B4472C86::2", Visible = true });

            service.SetAllViews(allViews);
            return true;
        }
    }
}
