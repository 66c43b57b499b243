/*
 * Appends visible views for application numbers 1 and 2 of one menu id to the full loaded view
 * list, which then goes back whole to SetAllViews, with no check for Ids already present.
 */
using ConsultaAlunos.Models.Admin.Conf;
using InovarMais.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ConsultaAlunos.Models.Migrations.Menus
{
    class AddDefaultViewsForTwoAppsMigration : IMigrateMenu
    {
        public int Version { get { return 19; } }

        public bool Run()
        {
            var ceuDasAprendizagensApps = new[] { 1 };
            var lceApps = new[] { 2 };

            Admin.Conf.Menus service = new Admin.Conf.Menus();
            var allViews = service.GetViews(true);
            var allApps = ceuDasAprendizagensApps.Concat(lceApps);


            allViews.AddRange(GetDefault("58F2B0BC", allApps));

            service.SetAllViews(allViews);
            return true;
        }

        /// <summary>
        /// Builds one visible entry per number, in sequence order; an empty aplicacoes gives an
        /// empty list and adds nothing.
        /// </summary>
        private List<Admin.Conf.Menus.View> GetDefault(string id, IEnumerable<int> aplicacoes)
        {
            var returnValue = new List<Admin.Conf.Menus.View>();
            foreach (var v in aplicacoes)
            {
                returnValue.Add(new Admin.Conf.Menus.View { Id = $"{id}::{v}", Visible = true });
            }
            return returnValue;
        }
    }
}
