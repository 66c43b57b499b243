using System.Collections.Generic;
using System.Linq;
using InovarServices;
using InovarServices.GLOBAL_;
using ConsultaAlunos.Models.FileManager;
using ServiceStack.Text;

namespace ConsultaAlunos.Models.Admin.Conf
{
    public class Menus
    {
        public class View
        {
            public string Id { get; set; }
            public bool Visible { get; set; }
        }

        /// <summary>
        /// Key under which the menu visibility list is persisted.
        /// </summary>
        public const string ConfigMenuKeys = "CONFIGMENUSCONSULTAHTML5";
        private const string FILE = "menus.json";

        /// <summary>
        /// Apenas utilizado para documentar a maneira como se carregou o ficheiro, agora é tudo no SIGE
        /// </summary>
        public List<View> GetViewsFromOldFile()
        {
            var storage = new Storage();
            var views = storage.ReadAllText(FILE).FromJson<List<View>>();
            if (views == null)
            {
                throw new System.Exception("Não conseguiu carregar o ficheiro " + FILE + "!");
            }
            return views;
        }

        /// <summary>
        /// With throwException false a missing configuration returns null, so callers must handle
        /// null.
        /// </summary>
        public List<View> GetViews(bool throwException = true)
        {
            var views = NewModelPersistence.DeSerializeModel<List<View>>(ConfigMenuKeys);
            if (views == null && throwException)
            {
                throw new System.Exception("Não conseguiu carregar os menus!");
            }
            return views;
        }

        /// <summary>
        /// Merges by Id: entries sharing an Id with the new ones are replaced, others kept.
        /// GetViews throws when nothing is stored yet, so use SetAllViews for the first save.
        /// </summary>
        public bool SetViews(List<View> views)
        {
            //ADD or REPLACE the new menus to the current set
            var currentMenus = GetViews();
            var newIds = views.Select(x => x.Id);

            //Remove all the new ones from the current set of menus
            currentMenus.RemoveAll(x => newIds.Contains(x.Id));

            //And add the new ones
            currentMenus.AddRange(views);

            NewModelPersistence.SerializeModel(currentMenus, ConfigMenuKeys);
            return true;
        }

        /// <summary>
        /// Overwrites the whole stored set, dropping menus not in the list.
        /// </summary>
        public bool SetAllViews(List<View> views)
        {
            NewModelPersistence.SerializeModel(views, ConfigMenuKeys);
            return true;
        }
    }
}
