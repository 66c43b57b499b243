/*
 * Serves the menu view configuration. The admin and aluno list routes return the same list, and so
 * do the two single-view routes. GetViews loads all views and removes those with a fixed Id prefix
 * when the Alunos configuration does not use extra activities. Saving hands the posted list to
 * Menus.SetViews and then reloads MenuAuthorizer, so changes take effect for later authorization
 * checks.
 */
using System;
using InovarMais.Core;
using InovarMais.Core.Extensions;
using Nancy;
using Nancy.ModelBinding;
using System.Linq;
using Nancy.Security;
using ConsultaAlunos.Models;
using System.Collections.Generic;
using InovarMais.Core.Shared;
using InovarServices;
using ConsultaAlunos.Models.Admin.Conf;
using static ConsultaAlunos.Models.Admin.Conf.Menus;

namespace ConsultaAlunos.Controllers.Admin.Conf
{
    public class MenusController : SecureNancyModule
    {
        public MenusController() : base()
        {
            Get["api/admin/conf/menus"] = p =>
            {
                return Response.AsJson(this.GetViews());
            };

            Get["api/aluno/conf/menus"] = p =>
            {
                return Response.AsJson(this.GetViews());
            };

            Post["api/admin/conf/menus"] = p =>
            {
                var items = this.Bind<List<View>>();
                return Response.AsJson(this.PostViews(items));
            };

            Get["api/aluno/conf/menus/{id:string}"] = p =>
            {
                var id = (string)p.id;
                var view = this.GetView(id);
                return Response.AsJson(view);
            };

            Get["api/admin/conf/menus/{id:string}"] = p =>
            {
                var id = (string)p.id;
                var view = this.GetView(id);
                return Response.AsJson(view);
            };

        }

        internal List<View> GetViews()
        {
            var menus = new Menus();
            var all = menus.GetViews(true);

            var config = new ConfigInovarAlunosManager(AppItem.Alunos);
            // The filter applies only when reading; PostViews saves the posted list exactly as
            // received.
            if (!config.UsaAtividadesExtra())
            {
                // Removes every view whose Id begins with the prefix, together with any child
                // views that share it.
                all.RemoveAll(x => x.Id.StartsWith("C121D7D9::"));
            }

            return all;
        }

        /// <summary>
        /// Searches the filtered list, so a view hidden by the prefix filter is reported as not
        /// found.
        /// </summary>
        private View GetView(string id)
        {
            var all = this.GetViews();
            var result = all.FirstOrDefault(x => x.Id == id);
            if (result == null)
            {
                // An unknown id yields a default View, so the response is an object with default
                // values rather than JSON null.
                return new View();
            }
            return result;
        }

        private bool PostViews(List<View> views)
        {
            var menus = new Menus();
            var result = menus.SetViews(views);
            // The authorizer is reloaded whether or not SetViews reported success.
            MenuAuthorizer.ReloadViewsConfiguration();
            return result;
        }
    }
}
