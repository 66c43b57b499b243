/*
 * Menu-view migrations, each with a fixed Version number that the runner uses to order them and to
 * record which have been applied. Each view-editing step loads the views with GetViews(true), adds
 * or removes entries by id, and writes the complete list back with SetAllViews. Ids take the form
 * "<code>::<n>", matching those built by the seeding migration. Two steps touch other data: one
 * copies views from the old file into model persistence, and the other deletes the App_Data/Public
 * folder.
 */
using System.Linq;
using ConsultaAlunos.Models.Admin.Conf;

namespace ConsultaAlunos.Models.Migrations.Menus
{
    internal class AddNumberedMenuViews : IMigrateMenu
    {
        /// <summary>
        /// Migrations run in Version order, not in the order they appear here. This one, at 13,
        /// runs last.
        /// </summary>
        public int Version { get { return 13; } }

        public bool Run()
		{
			var menusModel = new Admin.Conf.Menus();
			var menus = menusModel.GetViews(true);
			// Each of ::1, ::2 and ::3 is checked separately, so ids already present are kept and
			// only the missing ones are added. A rerun leaves the list unchanged.
			for (int i = 1; i <= 3; i++) if (!menus.Any(x => x.Id == string.Format("F641CE8E::{0}", i)))
				menus.Add(new Admin.Conf.Menus.View { Id = string.Format("F641CE8E::{0}", i), Visible = true });

			menusModel.SetAllViews(menus);
            return true;
        }
    }

	
    internal class EnsureTayjtxxView2 : IMigrateMenu
    {
        public int Version { get { return 11; } }

        public bool Run()
		{
			var menusModel = new Admin.Conf.Menus();
			var menus = menusModel.GetViews(true);
			// The Any check makes the add idempotent, so running this step again does not
			// duplicate the view.
			if (!menus.Any(x => x.Id == "TAYJTXX3::2"))
				menus.Add(new Admin.Conf.Menus.View { Id = "TAYJTXX3::2", Visible = true });

			menusModel.SetAllViews(menus);
            return true;
        }
    }

	internal class EnsureD80cdedView2 : IMigrateMenu
    {
        public int Version { get { return 2; } }

        public bool Run()
		{
			var menusModel = new Admin.Conf.Menus();
			var menus = menusModel.GetViews(true);
			if (!menus.Any(x => x.Id == "D80CDED0::2"))
				menus.Add(new Admin.Conf.Menus.View { Id = "D80CDED0::2", Visible = true });

			menusModel.SetAllViews(menus);
            return true;
        }
    }

	internal class AdjustMenuViews : IMigrateMenu
    {
        public int Version { get { return 3; } }

        public bool Run()
		{
			var menusModel = new Admin.Conf.Menus();
			var menus = menusModel.GetViews(true);
			// The seed gives this code only ::1 and ::3, so this step fills in ::2.
			if (!menus.Any(x => x.Id == "EA1E6B70::2"))
				menus.Add(new Admin.Conf.Menus.View { Id = "EA1E6B70::2", Visible = true });

			// esconder para todos
			menus.RemoveAll(x => x.Id == "3AC73FE0::2");
			menus.RemoveAll(x => x.Id == "8295371B::2");
			menus.RemoveAll(x => x.Id == "B4472C86::2");

			menusModel.SetAllViews(menus);
            return true;
        }
    }

	internal class RemoveLegacyView : IMigrateMenu
    {
        public int Version { get { return 4; } }

        public bool Run()
		{
			var menusModel = new Admin.Conf.Menus();
			var menus = menusModel.GetViews(true);

			// esconder para todos
			menus.RemoveAll(x => x.Id.Contains("24AE8FD4"));

			// Because the match uses Contains rather than equality, every id containing the code
			// has been removed by this point, for example the seeded "24AE8FD4::1".
			menusModel.SetAllViews(menus);
            return true;
        }
    }

	internal class RemoveLevelThreeViews : IMigrateMenu
    {
        public int Version { get { return 5; } }

        public bool Run()
		{
			var menusModel = new Admin.Conf.Menus();
			var menus = menusModel.GetViews(true);

			// esconder para todos
			menus.RemoveAll(x => x.Id == "8295371B::3");
			menus.RemoveAll(x => x.Id == "B4472C86::3");
			menus.RemoveAll(x => x.Id == "09485683::3");

			menusModel.SetAllViews(menus);
            return true;
        }
    }

	internal class EnsureView73452ad5Level2 : IMigrateMenu
    {
        public int Version { get { return 6; } }

        public bool Run()
		{
			var menusModel = new Admin.Conf.Menus();
			var menus = menusModel.GetViews(true);
			if (!menus.Any(x => x.Id == "73452AD5::2"))
				menus.Add(new Admin.Conf.Menus.View { Id = "73452AD5::2", Visible = true });

			menusModel.SetAllViews(menus);
            return true;
        }
    }

	internal class PersistLegacyViews : IMigrateMenu
    {
        public int Version { get { return 10; } }

        public bool Run()
		{
			var menusModel = new Admin.Conf.Menus();
			var oldFile = menusModel.GetViewsFromOldFile();
			// Copies the views read from the old file into model persistence under a fixed key.
			// The menu list itself is not changed here.
			InovarServices.NewModelPersistence.SerializeModel(oldFile, "CONFIGMENUSCONSULTAHTML5");
			return true;
        }
    }

    internal class DeletePublicData : IMigrateMenu
    {
        public int Version { get { return 12; } }

        public bool Run()
        {
            var dir = System.IO.Path.Combine((new Nancy.DefaultRootPathProvider()).GetRootPath(), "App_Data", "Public");
            // The delete is recursive, and it throws when the folder is missing. The runner
            // catches that exception and leaves version 12 unrecorded.
            System.IO.Directory.Delete(dir, true);
            return true;
        }
    }

	internal class EnsureTayjtxxView1 : IMigrateMenu
    {
        public int Version { get { return 9; } }

        public bool Run()
		{
			var menusModel = new Admin.Conf.Menus();
			var menus = menusModel.GetViews(true);
			if (!menus.Any(x => x.Id == "TAYJTXX3::1"))
				menus.Add(new Admin.Conf.Menus.View { Id = "TAYJTXX3::1", Visible = true });

			menusModel.SetAllViews(menus);
            return true;
        }
    }

	internal class EnsureAs5at54wView1 : IMigrateMenu
    {
        public int Version { get { return 8; } }

        public bool Run()
		{
			var menusModel = new Admin.Conf.Menus();
			var menus = menusModel.GetViews(true);
			if (!menus.Any(x => x.Id == "AS5AT54W::1"))
				menus.Add(new Admin.Conf.Menus.View { Id = "AS5AT54W::1", Visible = true });

			menusModel.SetAllViews(menus);
            return true;
        }
    }

	internal class AddThreeCf992b1Views : IMigrateMenu
    {
        public int Version { get { return 7; } }

        public bool Run()
		{
			var menusModel = new Admin.Conf.Menus();
			var menus = menusModel.GetViews(true);
			for (int i = 1; i <= 3; i++) if (!menus.Any(x => x.Id == string.Format("3CF992B1::{0}", i)))
				menus.Add(new Admin.Conf.Menus.View { Id = string.Format("3CF992B1::{0}", i), Visible = true });

			menusModel.SetAllViews(menus);
            return true;
        }
    }
}
