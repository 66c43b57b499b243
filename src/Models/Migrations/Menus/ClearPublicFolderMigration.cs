/*
 * Deletes every subdirectory of App_Data/Public, with all its contents, under the root path given
 * by Nancy's DefaultRootPathProvider. Files lying directly in Public are left in place.
 */
using ConsultaAlunos.Models.Admin.Conf;
using InovarMais.Data;
using System;
using System.IO;
using System.Web;

namespace ConsultaAlunos.Models.Migrations.Menus
{
    class ClearPublicFolderMigration : IMigrateMenu
    {
        public int Version { get { return 16; } }

        public bool Run()
        {
            var rootPath = new Nancy.DefaultRootPathProvider().GetRootPath();
            var publicIO = Path.Combine(rootPath, "App_Data", "Public");

            DirectoryInfo directory = new DirectoryInfo(publicIO);

            // GetDirectories throws if Public does not exist, and a failing Delete propagates out
            // of Run, so true is returned only once every subdirectory has gone.
            foreach (DirectoryInfo dir in directory.GetDirectories())
            {
                dir.Delete(true);
            }


            return true;
        }
    }
}
