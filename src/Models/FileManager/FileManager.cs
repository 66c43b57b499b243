/*
 * Resolves the App_Data folder under Nancy's root path, creating it if absent, and returns it as
 * the base path for the derived storage classes.
 */
using System.IO;
using Nancy;
using InovarServices.ErrorLog_ExtensionMethods;

namespace ConsultaAlunos.Models.FileManager
{
    class FileManager
    {
        public string GetRootPath()
        {
            var dir = Path.Combine(((new DefaultRootPathProvider()).GetRootPath()), "App_Data");
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            return dir;
        }
    }
}
