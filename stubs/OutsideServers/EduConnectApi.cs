// Stand-in for Edu-Connect's API (setting EduConnect.Url, base path educonnect/api), as the portal's
// src/Controllers/InovarSSO/EduConnectHelpers/EduConnectClientProxy calls it: a platform's access token for its PlatformId and
// ClientSecret, the other platforms a user reaches through the school (MISI) codes, and the single-use sync and auto-login
// tokens (generate, check, finalize). Platforms are registered with POST educonnect/api/registo/plataforma
// { PlatformId, Name, ClientSecret, Url, Groups: [{ GroupId, Name, SchoolMISICodes }] } (registering one anew drops its
// accounts and tokens). Everything is kept in memory; a finalized or unknown token is refused.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using Newtonsoft.Json;

namespace OutsideServers
{
    public static class EduConnectApi
    {
        public class Grupo
        {
            public Guid GroupId { get; set; }
            public string Name { get; set; }
            public List<string> SchoolMISICodes { get; set; } = new List<string>();
        }

        public class Plataforma
        {
            public Guid PlatformId { get; set; }
            public string Name { get; set; }
            public string ClientSecret { get; set; }
            /// <summary>Where the platform takes a token: the redirect addresses are Url?flow=...&amp;token=...</summary>
            public string Url { get; set; }
            public List<Grupo> Groups { get; set; } = new List<Grupo>();
        }

        /// <summary>A user's account on a platform (in one of its groups, for the target side of a sync), and the account it was synced with.</summary>
        private class Conta
        {
            public Guid Id = Guid.NewGuid();
            public Guid Plataforma;
            public Grupo Grupo;
            public string Utilizador, Nome;
            public DateTimeOffset SincronizadaEm;
            public Conta Ligada;
        }

        /// <summary>A sync or auto-login token: who asked for it and what it leads to.</summary>
        private class Pedido
        {
            public string Fluxo;
            public Plataforma Origem, Destino;
            public string Utilizador, NomeUtilizador, GrupoOrigem;
            public Grupo GrupoDestino;
            public Conta ContaDestino;
            public bool Finalizado;
        }

        private static readonly object trinco = new object();
        private static readonly Dictionary<Guid, Plataforma> plataformas = new Dictionary<Guid, Plataforma>();
        private static readonly Dictionary<string, Guid> acessos = new Dictionary<string, Guid>();
        private static readonly List<Conta> contas = new List<Conta>();
        private static readonly Dictionary<string, Pedido> pedidos = new Dictionary<string, Pedido>();

        /// <summary>The answer to a request on educonnect/api/...; null for any other path.</summary>
        public static object Handle(HttpListenerRequest request, string path, string body)
        {
            const string raiz = "educonnect/api/";
            if (!path.StartsWith(raiz)) return null;
            var partes = path.Substring(raiz.Length).Split('/');
            var metodo = request.HttpMethod;
            lock (trinco)
            {
                if (metodo == "POST" && path == raiz + "registo/plataforma") return Regista(JsonConvert.DeserializeObject<Plataforma>(body));
                if (metodo == "POST" && partes.Length == 4 && partes[1] == "oauth2" && partes[3] == "token") return Token(partes[0], body);
                if (partes[0] != "v1") return null;

                var auth = request.Headers["Authorization"] ?? "";
                if (!auth.StartsWith("Bearer ") || !acessos.TryGetValue(auth.Substring(7), out var id)) return new Resposta(401, "Token de acesso inválido.");
                var plataforma = plataformas[id];
                var utilizador = request.Headers["X-External-User-Id"] ?? "";
                if (metodo == "GET" && path == raiz + "v1/platform/others") return Outras(plataforma, utilizador, request.QueryString["schoolMISICodes"]);
                var fluxo = partes.Length > 1 ? partes[1] : "";
                if (fluxo != "sync" && fluxo != "auto-login") return null;
                if (metodo == "POST" && partes.Length == 2)
                    return fluxo == "sync" ? GeraSync(plataforma, utilizador, JsonConvert.DeserializeObject<SyncParam>(body)) : GeraAutoLogin(plataforma, utilizador, JsonConvert.DeserializeObject<AutoLoginParam>(body));
                if (metodo == "GET" && partes.Length == 3) return Verifica(plataforma, partes[2], fluxo, fluxo == "sync" ? (Func<Pedido, object>)VistaSync : VistaAutoLogin);
                if (metodo == "POST" && partes.Length == 4 && partes[3] == "finalize") return Finaliza(plataforma, partes[2], fluxo, utilizador);
                return null;
            }
        }

        private static object Regista(Plataforma nova)
        {
            if (nova == null || string.IsNullOrEmpty(nova.ClientSecret)) return new Resposta(400, "Plataforma sem segredo.");
            plataformas[nova.PlatformId] = nova;
            contas.RemoveAll(c => c.Plataforma == nova.PlatformId || c.Ligada?.Plataforma == nova.PlatformId);
            foreach (var k in acessos.Where(a => a.Value == nova.PlatformId).Select(a => a.Key).ToList()) acessos.Remove(k);
            foreach (var k in pedidos.Where(p => p.Value.Origem.PlatformId == nova.PlatformId || p.Value.Destino.PlatformId == nova.PlatformId).Select(p => p.Key).ToList()) pedidos.Remove(k);
            return new { nova.PlatformId, Groups = nova.Groups.Count };
        }

        private static object Token(string platformId, string body)
        {
            var form = HttpUtility.ParseQueryString(body ?? "");
            if (!Guid.TryParse(platformId, out var id) || !plataformas.TryGetValue(id, out var p) || form["grant_type"] != "client_credentials" || form["client_secret"] != p.ClientSecret)
                return new Resposta(401, "Cliente inválido.");
            var token = Novo();
            acessos[token] = id;
            return new Dictionary<string, object> { ["access_token"] = token, ["token_type"] = "Bearer", ["expires_in"] = 3600 };
        }

        private static object Outras(Plataforma origem, string utilizador, string codigos)
        {
            var lista = (codigos ?? "").Split(',').Select(c => c.Trim()).Where(c => c != "").ToList();
            return plataformas.Values.Where(p => p.PlatformId != origem.PlatformId)
                .Select(p => new
                {
                    p.PlatformId,
                    PlatformName = p.Name,
                    Accounts = p.Groups.Where(g => g.SchoolMISICodes.Intersect(lista).Any()).Select(g =>
                    {
                        var conta = contas.FirstOrDefault(c => c.Plataforma == p.PlatformId && c.Grupo == g && c.Ligada.Plataforma == origem.PlatformId && c.Ligada.Utilizador == utilizador);
                        var pendente = pedidos.FirstOrDefault(x => x.Value.Fluxo == "sync" && !x.Value.Finalizado && x.Value.Origem == origem && x.Value.Utilizador == utilizador && x.Value.GrupoDestino == g);
                        return new
                        {
                            TargetPlatformClientId = p.PlatformId,
                            TargetExternalGroupId = g.GroupId,
                            TargetExternalGroupName = g.Name,
                            HasAccount = conta != null,
                            TargetUserAccountId = conta?.Id,
                            TargetUserAccountExternalUserId = conta?.Utilizador,
                            TargetUserAccountSyncDate = conta?.SincronizadaEm,
                            SchoolMISICodes = g.SchoolMISICodes.Intersect(lista).ToList(),
                            PendingSyncRequestUrl = pendente.Key == null ? null : Endereco(p, "sync", pendente.Key),
                        };
                    }).ToList(),
                })
                .Where(p => p.Accounts.Any()).ToList();
        }

        private class SyncParam
        {
            public string SourceExternalGroupExternalId { get; set; }
            public string SourceExternalUserName { get; set; }
            public Guid TargetPlatformClientId { get; set; }
            public Guid TargetExternalGroupId { get; set; }
        }

        private static object GeraSync(Plataforma origem, string utilizador, SyncParam p)
        {
            if (string.IsNullOrWhiteSpace(utilizador)) return new Resposta(400, "Utilizador em falta.");
            if (p == null || p.TargetPlatformClientId == origem.PlatformId || !plataformas.TryGetValue(p.TargetPlatformClientId, out var destino)) return new Resposta(400, "Plataforma de destino inválida.");
            var grupo = destino.Groups.FirstOrDefault(g => g.GroupId == p.TargetExternalGroupId);
            if (grupo == null) return new Resposta(400, "Grupo de destino inválido.");
            return Guarda(new Pedido { Fluxo = "sync", Origem = origem, Destino = destino, Utilizador = utilizador, NomeUtilizador = p.SourceExternalUserName, GrupoOrigem = p.SourceExternalGroupExternalId, GrupoDestino = grupo });
        }

        private class AutoLoginParam
        {
            public Guid TargetPlatformClientId { get; set; }
            public Guid TargetUserAccountId { get; set; }
        }

        private static object GeraAutoLogin(Plataforma origem, string utilizador, AutoLoginParam p)
        {
            var conta = contas.FirstOrDefault(c => p != null && c.Id == p.TargetUserAccountId && c.Plataforma == p.TargetPlatformClientId);
            if (conta == null || conta.Ligada.Plataforma != origem.PlatformId || conta.Ligada.Utilizador != utilizador) return new Resposta(403, "Conta de destino não associada ao utilizador.");
            return Guarda(new Pedido { Fluxo = "auto-login", Origem = origem, Destino = plataformas[conta.Plataforma], Utilizador = utilizador, NomeUtilizador = conta.Ligada.Nome, GrupoDestino = conta.Grupo, ContaDestino = conta });
        }

        private static string Guarda(Pedido pedido)
        {
            var token = Novo();
            pedidos[token] = pedido;
            return Endereco(pedido.Destino, pedido.Fluxo, token);
        }

        /// <summary>The token, when it is one of that flow for this platform and not finalized yet; else the refusal.</summary>
        private static object Verifica(Plataforma destino, string token, string fluxo, Func<Pedido, object> vista)
        {
            if (!pedidos.TryGetValue(token, out var p) || p.Fluxo != fluxo || p.Destino != destino || p.Finalizado) return new Resposta(404, "Token inválido.");
            return vista(p);
        }

        private static object Finaliza(Plataforma destino, string token, string fluxo, string utilizador)
        {
            var erro = Verifica(destino, token, fluxo, p => null);
            if (erro != null) return erro;
            var pedido = pedidos[token];
            if (fluxo == "auto-login" && utilizador != pedido.ContaDestino.Utilizador) return new Resposta(403, "O token é de outro utilizador.");
            if (fluxo == "sync")
            {
                if (string.IsNullOrWhiteSpace(utilizador)) return new Resposta(400, "Utilizador em falta.");
                var origem = new Conta { Plataforma = pedido.Origem.PlatformId, Utilizador = pedido.Utilizador, Nome = pedido.NomeUtilizador, SincronizadaEm = DateTimeOffset.Now };
                var conta = new Conta { Plataforma = destino.PlatformId, Grupo = pedido.GrupoDestino, Utilizador = utilizador, SincronizadaEm = origem.SincronizadaEm, Ligada = origem };
                origem.Ligada = conta;
                contas.Add(conta);
            }
            pedido.Finalizado = true;
            return new Resposta(200, null);
        }

        private static object VistaSync(Pedido p) => new
        {
            SourcePlatformName = p.Origem.Name,
            SourcePlatformClientName = p.Origem.Name,
            SourceExternalGroupExternalName = p.GrupoOrigem,
            SourceExternalUserId = p.Utilizador,
            SourceExternalUserName = p.NomeUtilizador,
            TargetPlatformName = p.Destino.Name,
            TargetPlatformClientName = p.Destino.Name,
            TargetExternalGroupExternalId = p.GrupoDestino.GroupId.ToString(),
            TargetExternalGroupExternalName = p.GrupoDestino.Name,
        };

        private static object VistaAutoLogin(Pedido p) => new
        {
            SourcePlatformName = p.Origem.Name,
            SourcePlatformClientName = p.Origem.Name,
            SourceUserName = p.NomeUtilizador,
            TargetPlatformName = p.Destino.Name,
            TargetPlatformClientName = p.Destino.Name,
            TargetExternalGroupExternalId = p.GrupoDestino?.GroupId.ToString(),
            TargetExternalGroupExternalName = p.GrupoDestino?.Name,
            TargetUserExternalId = p.ContaDestino.Utilizador,
        };

        private static string Endereco(Plataforma destino, string fluxo, string token) => $"{destino.Url}?flow={fluxo}&token={token}";

        /// <summary>A new token: lower-case hex (paths reach this server lower-cased).</summary>
        private static string Novo() => Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
    }
}
