/*
 * Seeds the default menu views as migration version 1, but only when no views exist; an existing
 * list is left untouched. All seventeen codes are written back in a single SetAllViews call.
 */
using System.Collections.Generic;
using System.Linq;
using ConsultaAlunos.Models.Admin.Conf;
using InovarServices;

namespace ConsultaAlunos.Models.Migrations.Menus
{
    class SeedDefaultViews : IMigrateMenu
    {
        public int Version { get { return 1; } }

        public bool Run()
		{
			var menusModel = new Admin.Conf.Menus();
			var menus = menusModel.GetViews(false);
			if (menus == null) menus = new List<Admin.Conf.Menus.View>();

			// Seeding only into an empty list keeps this step from overwriting views that were
			// configured before it runs.
			if (!menus.Any())
			{
				var aplicacoesSempreAtivas = new int[] { 1 };
				var aplicacoesTransferido = new int[] { 2 };
				var aplicacoesReprovado = new int[] { 3 };

				// These concatenations give {1, 3} and {1, 2, 3}. Together with the single-element
				// arrays, each code gets views for the matching ::1, ::2 and ::3 suffixes.
				var aplicacoesSemTransferido = aplicacoesSempreAtivas.Concat(aplicacoesReprovado);

				var aplicacoesSempre = aplicacoesSempreAtivas.Concat(aplicacoesTransferido).Concat(aplicacoesReprovado);

				// For example, this adds "EA1E6B70::1" and "EA1E6B70::3" and leaves ::2 to a later
				// migration.
				menus.AddRange(this.GetDefault("EA1E6B70", aplicacoesSemTransferido));
				menus.AddRange(this.GetDefault("BB259B05", aplicacoesSempre));
				menus.AddRange(this.GetDefault("F8F6FAD7", aplicacoesSempre));
				menus.AddRange(this.GetDefault("3A902E3E", aplicacoesSempre));
				menus.AddRange(this.GetDefault("F143F190", aplicacoesSempre));
				menus.AddRange(this.GetDefault("5115D337", aplicacoesSemTransferido));
				menus.AddRange(this.GetDefault("AF932F59", aplicacoesSempre));
				menus.AddRange(this.GetDefault("3AC73FE0", aplicacoesSempre));
				menus.AddRange(this.GetDefault("D80CDED0", aplicacoesSemTransferido));
				menus.AddRange(this.GetDefault("88A0A047", aplicacoesSemTransferido));
				menus.AddRange(this.GetDefault("8295371B", aplicacoesSempre));
				menus.AddRange(this.GetDefault("09485683", aplicacoesSempre));
				menus.AddRange(this.GetDefault("B4472C86", aplicacoesSempre));
				menus.AddRange(this.GetDefault("24AE8FD4", aplicacoesSempreAtivas));
				menus.AddRange(this.GetDefault("085708D8", aplicacoesSempre));
				menus.AddRange(this.GetDefault("8F55793A", aplicacoesSempreAtivas));
				menus.AddRange(this.GetDefault("73452AD5", aplicacoesSempreAtivas));

				menusModel.SetAllViews(menus);
			}

			return true;
		}

        /// <summary>
        /// Builds one visible view per number, with the id "&lt;id&gt;::&lt;number&gt;". An empty
        /// sequence yields an empty list.
        /// </summary>
        private List<Admin.Conf.Menus.View> GetDefault(string id, IEnumerable<int> aplicacoes)
		{
			var list = new List<Admin.Conf.Menus.View>();

			foreach (var app in aplicacoes)
			{
				list.Add(new Admin.Conf.Menus.View
				{
					Id = string.Format("{0}::{1}", id, app),
					Visible = true
				});
			}

			return list;
		}
    }
}
