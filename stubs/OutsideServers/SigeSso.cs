// Stand-in for SIGE's single sign-on (base path sige/, the address the portal reads from Configuracao.URLSige or
// EndPointInovarSIGE), as src/Controllers/SIGE/SSigi9Auth calls it: SSO/Login?ApiKey=...&Token=... answers the session
// (Processo, Perfil, IDAluno) the token stands for and makes it the API key's current one; SSO/Logout?ApiKey=... ends that
// current session, so its token signs in no more. SIGE's own sign-in, which reads the portal's state token through
// api/sgi9auth/Token/{token}, is done by the caller: it posts the session read there to POST sige/SSO/Sessao and gets SIGE's
// token { Token }. Sessions are kept in memory.
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;

namespace OutsideServers
{
    public static class SigeSso
    {
        public class Sessao
        {
            public string Processo { get; set; }
            public string Perfil { get; set; }
            public int IDAluno { get; set; }
        }

        private static readonly Dictionary<string, Sessao> sessoes = new Dictionary<string, Sessao>();
        private static readonly Dictionary<string, string> atuais = new Dictionary<string, string>();

        /// <summary>The answer to a request on sige/SSO/...; null for any other path.</summary>
        public static object Handle(HttpListenerRequest request, string path, string body)
        {
            if (!path.StartsWith("sige/sso/")) return null;
            var apiKey = request.QueryString["ApiKey"];
            lock (sessoes)
            {
                switch (request.HttpMethod + " " + path.Substring("sige/sso/".Length))
                {
                    case "POST sessao":
                        var sessao = JsonConvert.DeserializeObject<Sessao>(body ?? "");
                        if (sessao == null || string.IsNullOrWhiteSpace(sessao.Processo)) return new Resposta(400, "Sessão sem processo.");
                        var token = Guid.NewGuid().ToString("N");
                        sessoes[token] = sessao;
                        return new { Token = token };
                    case "GET login":
                    case "POST login":
                        var pedido = request.QueryString["Token"] ?? "";
                        if (string.IsNullOrWhiteSpace(apiKey) || !sessoes.ContainsKey(pedido)) return new Resposta(401, null);
                        atuais[apiKey] = pedido;
                        return sessoes[pedido];
                    case "GET logout":
                    case "POST logout":
                        if (string.IsNullOrWhiteSpace(apiKey)) return new Resposta(401, null);
                        if (atuais.TryGetValue(apiKey, out var atual)) sessoes.Remove(atual);
                        atuais.Remove(apiKey);
                        return new { Terminada = atual };
                }
            }
            return null;
        }
    }
}
