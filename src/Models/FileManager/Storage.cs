/*
 * Reads and writes UTF-8 text files inside App_Data/Storage, creating that folder on demand. Every
 * file name goes through ResolveSafePath, which rejects names containing a "../" or "..\" segment
 * and any name whose full path falls outside the folder. The public methods turn such a rejection,
 * or any exception, into "" or false instead of throwing.
 */
using System;
using System.IO;
using System.Text;
using InovarServices.ErrorLog_ExtensionMethods;

namespace ConsultaAlunos.Models.FileManager
{
    class Storage : FileManager
    {
        internal string GetFolderPath()
        {
            var dir = Path.Combine(GetRootPath(), "Storage");
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            return dir;
        }

        public string ReadAllText(string fileName)
        {
            try
            {
                var safeFileName = this.ResolveSafePath(fileName);
                if (string.IsNullOrEmpty(safeFileName))
                    return "";

                return File.ReadAllText(safeFileName, Encoding.UTF8);
            }
            catch
            {
                return "";
            }
        }

        public bool WriteAllText(string content, string fileName)
        {
            try
            {
                var safeFileName = this.ResolveSafePath(fileName);
                if (string.IsNullOrEmpty(safeFileName))
                    return false;

                File.WriteAllText(safeFileName, content, Encoding.UTF8);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the full path when it is the Storage folder itself or lies under it, and ""
        /// otherwise. An absolute fileName replaces the base in Path.Combine, so it passes only if
        /// it already points inside Storage.
        /// </summary>
        private string ResolveSafePath(string fileName)
        {
            if (!ValidPath(fileName))
                return "";

            var baseFolder = Path.GetFullPath(this.GetFolderPath());
            var fullPath = Path.GetFullPath(Path.Combine(baseFolder, fileName));

            // Appending the separator keeps a sibling folder such as "Storage2" from matching the
            // "Storage" prefix. The comparison ignores case.
            if (!fullPath.StartsWith(baseFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(fullPath, baseFolder, StringComparison.OrdinalIgnoreCase))
                return "";

            if (!this.IsPathWithinFolder(fullPath, baseFolder))
                return "";

            return fullPath;
        }

        private bool IsPathWithinFolder(string fullPath, string folderPath)
        {
            var normalizedFullPath = Path.GetFullPath(fullPath);
            var normalizedFolderPath = Path.GetFullPath(folderPath);

            return normalizedFullPath.StartsWith(normalizedFolderPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)
                   || string.Equals(normalizedFullPath, normalizedFolderPath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Null or empty input is rejected as well.
        /// </summary>
        public static bool ValidPath(string path)
        {
            return path != null && !string.IsNullOrEmpty(path) && !path.Contains("../") && !path.Contains(@"..\");
        }
    }
}
