// Stand-in for the activity-plan app (PAA) that the program reaches through Models/Request.GetClient(AppItem.PAA) (setting
// Ligacoes.PAA): a student's questionnaire of a school year with its answers, taken on api/questionary (JSON carrying
// "processo" and "anoLetivo"), kept in memory and given back on api/questionary/{processo}/{anoLetivo}.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace OutsideServers
{
    public static class PaaApp
    {
        private static readonly Dictionary<string, JObject> questionarios = new Dictionary<string, JObject>();

        /// <summary>The answer to a request on api/questionary...; null for any other path.</summary>
        public static object Handle(string method, string path, string body)
        {
            var partes = path.Split('/');
            if (method == "GET" && partes.Length == 4 && partes[0] == "api" && partes[1] == "questionary")
            {
                lock (questionarios)
                    if (questionarios.TryGetValue(Chave(partes[2], partes[3]), out var q)) return q;
                return Json.Answer(false, 404, $"Não há questionário do processo {partes[2]} em {partes[3]}.");
            }
            if (method != "POST" || path != "api/questionary") return null;
            var dados = Json.Objeto(body);
            var processo = Valor(dados, "processo");
            var ano = Valor(dados, "anoLetivo");
            if (processo == null || ano == null) return Json.Answer(false, 400, "O questionário não diz o processo e o ano letivo.");
            lock (questionarios) questionarios[Chave(processo, ano)] = dados;
            return Json.Answer(true, 200, $"Questionário do processo {processo} em {ano} registado.");
        }

        private static string Chave(string processo, string ano) => processo + "/" + ano;

        private static string Valor(JObject dados, string nome)
        {
            var valor = dados.GetValue(nome, StringComparison.OrdinalIgnoreCase);
            return valor == null || string.IsNullOrWhiteSpace((string)valor) ? null : (string)valor;
        }
    }
}
