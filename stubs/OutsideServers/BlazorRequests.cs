// Stand-in for the Alunos school app's registration of page requests (setting Ligacoes.Alunos), as the portal's maker library
// (i9.API.InovarAlunos.BlazorRequests.Negotiator) calls it: POST api/blazorrequests { Pagina, Parametros: [{ Nome, Valor, Tipo }],
// SessionId } keeps the request in memory and answers { Id }; GET api/blazorrequests/{Id} gives it back, as the app's page
// reads it when the link is opened. A request without a page is refused.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace OutsideServers
{
    public static class BlazorRequests
    {
        private static readonly Dictionary<string, JObject> pedidos = new Dictionary<string, JObject>();

        /// <summary>The answer to a request on api/blazorrequests[/id]; null for any other path or an unknown id.</summary>
        public static object Handle(string method, string path, string body)
        {
            if (method == "POST" && path == "api/blazorrequests")
            {
                var pedido = Json.Objeto(body);
                if (string.IsNullOrWhiteSpace((string)pedido["Pagina"])) return new { OK = false, Message = "Falta a página do pedido." };
                var id = Guid.NewGuid().ToString("N");
                pedido["Id"] = id;
                lock (pedidos) pedidos[id] = pedido;
                return new { OK = true, Id = id };
            }
            if (method == "GET" && path.StartsWith("api/blazorrequests/"))
            {
                lock (pedidos) return pedidos.TryGetValue(path.Substring("api/blazorrequests/".Length), out var pedido) ? pedido : null;
            }
            return null;
        }
    }
}
