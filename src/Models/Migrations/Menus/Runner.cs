/*
 * Finds every non-interface IMigrateMenu type in the assembly and creates each one through its
 * parameterless constructor. It then runs, in ascending order, those whose version is not yet
 * recorded under SYS_NAME.
 */
using System;
using System.Linq;
using System.Reflection;

namespace ConsultaAlunos.Models.Migrations.Menus
{
    class Runner
    {
		private const string SYS_NAME = "0EB8B236::IMigrateMenu";

		public void Run()
		{
			var type = typeof(IMigrateMenu);
			var all = Assembly.GetAssembly(type).GetTypes().Where(x => type.IsAssignableFrom(x) && !x.IsInterface).Select(x => (IMigrateMenu)Activator.CreateInstance(x));
			var mgr = new FileManager.Version();
			if (mgr.GetLast(SYS_NAME) >= all.Max(x => x.Version))
				return;

			foreach (var update in all.OrderBy(x => x.Version))
			{
				try 
				{
					if (mgr.GetAll(SYS_NAME).Any(x => x.Version == update.Version))
						continue;

					// A false result stops all remaining migrations, while an exception skips only
					// the current one.
					if (!update.Run())
						return;

					mgr.Set(SYS_NAME, update.Version);
				}
				catch {}
			}
		}
    }
}
