/*
 * Appends one visible view for each of the application numbers 1, 2 and 3 of a single menu id to
 * the list from Menus.GetViews(true), then passes the whole list back to SetAllViews. The entries
 * are appended whether or not a view with the same Id is already loaded.
 */
using ConsultaAlunos.Models.Admin.Conf;
using InovarMais.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ConsultaAlunos.Models.Migrations.Menus
{
    class AddDefaultViewsForThreeAppsMigration : IMigrateMenu
    {
        public int Version { get { return 18; } }

        public bool Run()
        {
        
            var ceuDasAprendizagensApps = new[] { 1 };
            var lceApps = new[] { 2 };
            var citius = new[] { 3 };

            Admin.Conf.Menus service = new Admin.Conf.Menus();
            var allViews = service.GetViews(true);
            var allApps = ceuDasAprendizagensApps.Concat(lceApps).Concat(citius);

            //MENU TV5RVZH9
            allViews.AddRange(GetDefault("TV5RVZH9", allApps));
            
            service.SetAllViews(allViews);
            return true;
        }

        /// <summary>
        /// Builds one entry per number in aplicacoes, in their order, each with Id "menu::app":
        /// menu "X" and app 2 give "X::2".
        /// </summary>
        private List<Admin.Conf.Menus.View> GetDefault(string id, IEnumerable<int> aplicacoes)
        {
            var returnValue = new List<Admin.Conf.Menus.View>();
            foreach(var v in aplicacoes)
            {
                returnValue.Add(new Admin.Conf.Menus.View { Id = $"{id}::{v}", Visible = true });
            }
            return returnValue;
        }
    }
}
