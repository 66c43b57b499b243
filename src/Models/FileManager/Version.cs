/*
 * Keeps a list of system-name and version records in version.json in the Storage folder and
 * answers queries on it. Every query rereads the whole file, and Set rewrites the whole file after
 * appending one record. No state is held in the object between calls.
 */
using System.Collections.Generic;
using System.IO;
using InovarServices.ErrorLog_ExtensionMethods;
using System.Linq;
using ServiceStack.Text;

namespace ConsultaAlunos.Models.FileManager
{
    class Version : Storage
    {
        const string FILE = "version.json";

        public List<TheVersion> GetAll()
        {
            try
            {
                // Passing a full path still works because Path.Combine keeps an absolute second
                // argument, and that path lies inside Storage.
                var path = Path.Combine(this.GetFolderPath(), FILE);
                var raw = this.ReadAllText(path);
                var ret = raw.FromJson<List<TheVersion>>();
                // A missing, empty or unreadable file ends up here or in the catch as an empty
                // list.
                if (ret == null)
                    return new List<TheVersion>();

                ret.RemoveAll(x => x == null);
                return ret;
            }
            catch
            {
                return new List<TheVersion>();
            }
        }

        public List<TheVersion> GetAll(string sysName)
        {
            try
            {
                return this.GetAll().Where(x => x.System == sysName).ToList();
            }
            catch
            {
                return new List<TheVersion>();
            }
        }

        public int GetLast(string sysName)
        {
            var all = this.GetAll().Where(x => x.System == sysName);
            // A system with no records reports 0, so a migration numbered 1 still counts as
            // pending.
            if (!all.Any())
                return 0;

            return all.Max(x => x.Version);
        }

        public bool Set(string sysName, int version)
        {
            try
            {
                var all = this.GetAll();
                // An existing identical record makes Set a no-op that still reports success.
                if (all.Any(x => x.System == sysName && x.Version == version))
                    return true;
                
                all.Add(new TheVersion
                {
                    System = sysName,
                    Version = version
                });

                var path = Path.Combine(this.GetFolderPath(), FILE);
                var raw = all.ToJson();
                // A failed write returns false.
                if (!this.WriteAllText(raw, path))
                    return false;
            }
            catch 
            { 
                return false;
            }
            return true;
        }

        public class TheVersion
        {
            public string System { get; set; }
            public int Version { get; set; }
        }
    }
}
