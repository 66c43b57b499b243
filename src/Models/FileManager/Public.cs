namespace ConsultaAlunos.Models.FileManager
{
    using System;
    using System.IO;
    using System.Threading;
    internal class Public : FileManager
    {
        /// <summary>
        /// Number of minutes to keep the files in the Public folder before deleting them
        /// </summary>
        private const int MINUTES_TO_KEEP_FILES = 30;

        /// <summary>
        /// UserName to be used for the FolderName
        /// </summary>
        private string userName;

        /// <summary>
        /// Constructor, sets the folder to be used
        /// </summary>
        /// <param name="userName">Value to be used as folder name (UserName should be used)</param>
        public Public(string userName)
        {
            // Spaces become underscores so the folder name matches the user segment returned by
            // WriteAllBytes.
            this.userName = userName.Replace(' ', '_');

            // Delete all files from previous sessions older than MINUTES_TO_KEEP_FILES
            DeleteOldFiles();
        }

        /// <summary>
        /// Creates the user folder on first use, so callers can always list or write into it.
        /// </summary>
        private string GetFolderPath()
        {
            // Sample: \\fileserver.example\data\Public\44f129ed-38d8-4c10-b01f-775a7b3c5bea
            string folder = GetPathInside(Path.Combine(GetRootPath(), "Public"), userName);

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            return folder;
        }

        /// <summary>
        /// Combines a name with a base folder and makes sure the result stays within that folder
        /// </summary>
        private static string GetPathInside(string baseFolder, string name)
        {
            // The trailing separator makes the prefix test match whole folder names only, so a
            // sibling like "PublicX" cannot pass as inside "Public".
            string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(basePath, name));

            // GetFullPath has already resolved ".." segments, so a name such as "..\other" ends up
            // outside the base and is rejected here; the check ignores case.
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("The name must refer to a location inside its folder.", "name");
            }

            return fullPath;
        }

        /// <summary>
        /// Deletes the files old more than the number of minutes MINUTES_TO_KEEP_FILES
        /// </summary>
        private void DeleteOldFiles()
        {
            foreach (string f in Directory.GetFiles(GetFolderPath()))
            {
                FileInfo fileInfo = new FileInfo(f);
                // Age is judged by creation time against local time; a file created exactly 30
                // minutes ago is kept.
                if (fileInfo.CreationTime < DateTime.Now.AddMinutes(-MINUTES_TO_KEEP_FILES))
                {
                    // A file that cannot be deleted, for example one still open, is skipped and
                    // tried again by the next instance.
                    try
                    {
                        File.Delete(f);
                        Thread.Sleep(500);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Writes all bytes to a file
        /// </summary>
        /// <param name="bytes">Bytes</param>
        /// <param name="fileName">Name of the file to be created</param>
        /// <returns>Only the relative path {Folder}/{FileName}</returns>
        public string WriteAllBytes(byte[] bytes, string fileName)
        {
            // The file name is checked against the user folder too, so it cannot point into
            // another user's folder.
            string filePath = GetPathInside(GetFolderPath(), fileName);
            File.WriteAllBytes(filePath, bytes);

            // The returned path is built from the unchecked name; a failed write is passed on to
            // the caller, so the path is only returned for a written file.
            return Path.Combine("api", "public", userName, fileName);
        }
    }
}
