// Stand-in for the school's main app that the program reaches through Models/Request.GetClient(AppItem.Main) (setting
// Ligacoes.Main): the activities of the annual plan a student takes part in. An activity is taken on POST api/activities (JSON
// carrying "processo", "anoLetivo", "NomeAtividade" and its "lDatas": [{ data, inicio, termo }]), kept in memory and listed on
// GET api/activities/{processo}/{anoLetivo} (none: an empty list).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace OutsideServers
{
    public static class MainApp
    {
        private static readonly List<JObject> atividades = new List<JObject>();

        /// <summary>The answer to a request on api/activities...; null for any other path.</summary>
        public static object Handle(string method, string path, string body)
        {
            var partes = path.Split('/');
            if (method == "GET" && partes.Length == 4 && partes[0] == "api" && partes[1] == "activities")
                lock (atividades) return atividades.Where(a => (string)a["processo"] == partes[2] && (string)a["anoLetivo"] == partes[3]).ToList();
            if (method != "POST" || path != "api/activities") return null;
            var atividade = Json.Objeto(body);
            if (string.IsNullOrWhiteSpace((string)atividade["processo"]) || string.IsNullOrWhiteSpace((string)atividade["anoLetivo"]) || atividade["lDatas"] == null)
                return Json.Answer(false, 400, "A atividade não diz o processo, o ano letivo e as datas.");
            lock (atividades) atividades.Add(atividade);
            return Json.Answer(true, 200, $"Atividade {atividade["NomeAtividade"]} registada.");
        }
    }
}
