using Nancy;
using System;
using Nancy.Security;
using Nancy.ModelBinding;
using System.Collections.Generic;
using ConsultaAlunos.Models.Aluno;
using InovarServices.EnsinoBasico;
using System.Linq;
using InovarDal.DAL;
using InovarDal.DALMODELS;
using InovarDal.DALIDENT;
using ConsultaAlunos.Controllers.InovarSSO.EduConnectHelpers;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace ConsultaAlunos.Controllers.InovarSSO
{
    public class InovarSSOController : NancyModule
    {
        private const bool RestringirPorNif = true;

        /// <summary>
        /// Mensagem genérica devolvida ao cliente quando o pedido falha. O detalhe real fica apenas no log.
        /// </summary>
        private const string MensagemGenerica = "Não foi possível concluir o pedido.";
        /// <summary>
        /// Mensagem para quem inicia sessão na página de ligação sem ser Encarregado de Educação.
        /// </summary>
        public const string MensagemLoginNaoEE = "Para a ligação à plataforma de origem, é necessário iniciar sessão como Encarregado de Educação.";
        /// <summary>
        /// Nifs (9 dígitos) das escolas com a ligação SSO ativa. Escola fora desta lista ⇒ SSOAtivo() = false.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<string> NifsEscolasSSO =
            new System.Collections.Generic.HashSet<string> { "600081320", "600085139", "600085210" };
        /// <summary>
        /// Cache em memória do NIF da escola. Um valor vazio volta a ser consultado passados 5 minutos.
        /// </summary>
        private static string _nifEscola;
        private static System.DateTime _nifLidoEm = System.DateTime.MinValue;

        /// <summary>
        /// Funcionalidade desta escola ligada? Só quando o nif da escola (lido via GetNIFEscola)
        /// está na lista NifsEscolasSSO. Um NIF lido fica em cache; se vier vazio, volta a ser lido
        /// de 5 em 5 minutos. Em caso de falha do GetNIFEscola → falso até à próxima tentativa.
        /// </summary>
        private static bool SSOAtivo()
        {
            // A null NIF means it has never been read. An empty NIF means the last read returned
            // nothing, so it is retried only after 5 minutes. Any non-empty value stays cached for
            // the life of the process.
            if (_nifEscola == null || (_nifEscola.Length == 0 && (System.DateTime.Now - _nifLidoEm).TotalMinutes >= 5))
            {
                try
                {
                    // A null result is turned into an empty string so that the empty-retry branch
                    // above applies instead of re-reading on every call.
                    _nifEscola = (InovarServices.GLOBAL_.EscolaService.GetNIFEscola(1, InovarMais.Core.Shared.AppItem.BasicoSecundario) ?? "").Trim();
                    _nifLidoEm = System.DateTime.Now;
                }
                catch (System.Exception) { return false; }
            }
            // The comparison is exact and ordinal against the 9-digit list. A NIF read with spaces
            // still matches because it was trimmed, but other formatting would not.
            return NifsEscolasSSO.Contains(_nifEscola);
        }

        /// <summary>
        /// Deduplicação do log de SSO: a mesma etapa, com o mesmo detalhe e para o mesmo utilizador,
        /// só gera UMA linha a cada 10 min. O IP não entra na chave.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, System.DateTime> _logsRecentes
            = new System.Collections.Concurrent.ConcurrentDictionary<string, System.DateTime>();

        private static bool JaRegistadoRecentemente(string etapa, string detalhe, string utilizador)
        {
            // The IP is deliberately left out of the key, so the same failure from different
            // addresses for one user collapses into one line per 10 minutes. A null user and a
            // null detail simply concatenate as empty text.
            string chave = etapa + "|" + utilizador + "|" + detalhe;
            var agora = System.DateTime.Now;

            System.DateTime ultimo;
            if (_logsRecentes.TryGetValue(chave, out ultimo))
                if ((agora - ultimo).TotalMinutes < 10) return true;

            // Stale entries are only pruned once the map grows past 500. Entries younger than 10
            // minutes are kept even then, so the map can stay above 500.
            if (_logsRecentes.Count > 500)
                foreach (string k in _logsRecentes.Where(x => (agora - x.Value).TotalMinutes >= 10).Select(x => x.Key).ToList())
                    _logsRecentes.TryRemove(k, out _);
            // The timestamp is refreshed only when a line is actually written. Suppressed repeats
            // do not extend the 10-minute window.
            _logsRecentes[chave] = agora;
            return false;
        }

        /// <summary>
        /// Regista uma operação do SSO no log do sistema. Se o próprio registo falhar, o erro
        /// NUNCA se propaga ao caminho que está a ser observado.
        /// </summary>
        private static void LogSSO(string etapa, string detalhe, string utilizador = null, string ip = null)
        {
            try
            {
                // Deduplication runs before the write. A repeated message within 10 minutes is
                // dropped entirely, not counted.
                if (JaRegistadoRecentemente(etapa, detalhe, utilizador))
                    return;
                new InovarServices.EnsinoBasico.LogService(
                    string.IsNullOrWhiteSpace(utilizador) ? "inovarsso" : utilizador,
                    ip ?? ""
                ).SetLog("SSO " + etapa, detalhe ?? "");
            }
            catch (System.Exception) { }
        }

        /// <summary>Valor legível do detalhe de uma resposta/exceção para ser gravado no log do sistema.</summary>
        private static string Detalhe(object resposta)
        {
            // Strings are logged as they are. Anything else, such as the anonymous diagnostic
            // object, is serialized to JSON, and a serialization failure yields a fixed
            // placeholder instead of throwing into the logging path.
            try { return (resposta as string) ?? JsonConvert.SerializeObject(resposta); }
            catch (System.Exception) { return "(detalhe indisponível)"; }
        }

        /// <summary>
        /// Para uma <see cref="InovarSSOController.ErroSSOException"/> devolve a mensagem e o diagnóstico;
        /// para as restantes exceções, apenas a mensagem.
        /// </summary>
        private static object RespostaErro(System.Exception ex)
        {
            var tipado = ex as InovarSSOController.ErroSSOException;
            // Only ErroSSOException carries a diagnostic payload. Other exceptions contribute just
            // their message, so their log detail is a plain JSON string.
            return tipado == null ? (object)ex.Message : new { mensagem = tipado.Message, diagnostico = tipado.Diagnostico };
        }

        /// <summary>
        /// Leitura em direto de "quem está (ou não) associado a quê", usada no diagnóstico quando
        /// alguma etapa falha. Best-effort: falhas desta leitura nunca atrapalham a operação principal.
        /// </summary>
        private static object EstadoAssociacoes(string selfHost, string idUser, UserIdentity user)
        {
            try
            {
                // This goes through the same 10-minute MISI cache as normal requests, so the
                // diagnostic can reflect school codes read up to 10 minutes earlier.
                var leitura = ObterPlataformas(selfHost, idUser, user);
                // With no MISI codes the platform service is never called, which is why this case
                // returns a sentence instead of an empty list.
                if (!leitura.Misi.Codigos.Any()) return "Sem códigos MISI de escolas para o utilizador.";
                return leitura.Plataformas
                    .SelectMany(p => (p.Accounts ?? new System.Collections.Generic.List<EduConnectClientProxy.GetOtherPlatformsResult.Account>())
                        .Select(a => new { plataforma = p.PlatformName, grupo = a.TargetExternalGroupName, associado = a.HasAccount, contaAssociada = a.TargetUserAccountId, sincronizadaEm = a.TargetUserAccountSyncDate, temPedidoPorRealizar = !string.IsNullOrEmpty(a.PendingSyncRequestUrl) })).ToList();
            }
            catch (System.Exception ex) { return "Não foi possível obter: " + ex.Message; }
        }

        /// <summary>Valida o formato de um token antes de o enviar à plataforma.</summary>
        private static void ValidarFormatoToken(string token)
        {
            if (string.IsNullOrWhiteSpace(token)) throw new System.Exception("Token em falta.");
            if (!_formatoToken.IsMatch(token)) throw new System.Exception("Token inválido.");
        }

        private static readonly Regex _formatoToken = new Regex("^[A-Za-z0-9_-]{20,200}$");

        #region Códigos das escolas e plataformas em cache

        /// <summary>Cache por (idUser,idAluno), com TTL de 10 min. idAluno 0 ⇒ todos os educandos.</summary>
        private class MISIEmMemoria { public System.DateTime LidoEm; public DadosMISI Dados; }
        private class LeituraPlataformas { public DadosMISI Misi; public List<EduConnectClientProxy.GetOtherPlatformsResult> Plataformas; }
        private static readonly ConcurrentDictionary<string, MISIEmMemoria> _misiCache = new ConcurrentDictionary<string, MISIEmMemoria>();

        /// <summary>
        /// Códigos MISI das escolas dos educandos do utilizador no ano letivo ativo, em cache por
        /// (idUser,idAluno) (ver <see cref="MISIEmMemoria"/>).</summary>
        private static DadosMISI ObterMISI(string idUser, UserIdentity user, int idAluno)
        {
            // Any non-positive idAluno is normalized to 0, so -1 and 0 share the "all children"
            // cache entry. For example, user "EE_42" with idAluno 7 uses the key "EE_42|7".
            string chave = $"{idUser}|{(idAluno > 0 ? idAluno : 0)}";
            MISIEmMemoria cache;
            // An expired entry is recomputed and overwritten rather than removed. Entries for
            // users who never return stay in memory.
            if (_misiCache.TryGetValue(chave, out cache) && (System.DateTime.Now - cache.LidoEm).TotalMinutes < 10) return cache.Dados;
            var dados = CalcularMISI(user, idAluno);
            _misiCache[chave] = new MISIEmMemoria { LidoEm = System.DateTime.Now, Dados = dados };
            return dados;
        }

        private static LeituraPlataformas ObterPlataformas(string selfHost, string idUser, UserIdentity user, int idAluno = 0)
        {
            var misi = ObterMISI(idUser, user, idAluno);
            var plataformas = new LeituraPlataformas { Misi = misi, Plataformas = new System.Collections.Generic.List<EduConnectClientProxy.GetOtherPlatformsResult>() };
            // The partner platform is only queried when at least one school code exists. The codes
            // are sent as a single comma-separated string, for example "123,456".
            if (misi.Codigos.Any())
                plataformas.Plataformas = EduConnectClientProxy.Instance.GetOtherPlatforms(selfHost, idUser, string.Join(",", misi.Codigos))
                    ?? new System.Collections.Generic.List<EduConnectClientProxy.GetOtherPlatformsResult>();
            return plataformas;
        }

        private class DadosMISI
        {
            public int AnoLetivo;
            public List<int> IdsEE = new List<int>();
            public List<int> IdsEscolas = new List<int>();
            public List<string> Codigos = new List<string>();
        }

        /// <summary>
        /// "<paramref name="idAluno"/>" = 0 (ou omitido) ⇒ todos os educandos de que o utilizador é EE;
        /// com um idAluno > 0, só esse educando.
        /// </summary>
        private static DadosMISI CalcularMISI(UserIdentity user, int idAluno = 0)
        {
            var misi = new DadosMISI();
            // A missing identity or child list yields empty data with AnoLetivo 0, which callers
            // treat as "no codes".
            if (user == null || user.Alunos == null) return misi;

            misi.AnoLetivo = new AnoLectivoService().GetAnoLectivoActivo(1);
            // Only children for whom the user is the guardian (IsEE) count. When idAluno is given
            // and the user is not EE for that child, the list is empty.
            misi.IdsEE = user.Alunos.Where(x => x.IsEE && (idAluno <= 0 || x.idAluno == idAluno)).Select(x => x.idAluno).ToList();
            if (!misi.IdsEE.Any()) return misi;

            misi.IdsEscolas = new InovarServices.Consulta.MatriculaService().DaIDsEscolasDosAlunosNoAnoLetivo(misi.IdsEE, misi.AnoLetivo);
            if (!misi.IdsEscolas.Any()) return misi;

            // Codes are trimmed, and empty or "0" codes are dropped. Duplicates are removed, so
            // two schools in the same group send their code once.
            misi.Codigos = UtilService.HashEscolaAgrupamento(misi.IdsEscolas).Values
                .Select(x => (x.CodigoEscolaMISI ?? "").Trim()).Where(x => x != "" && x != "0").Distinct().ToList();
            return misi;
        }

        /// <summary>
        /// Nome do encarregado de educação, lido da primeira matrícula de um educando no ano letivo ativo
        /// (básico/secundário ou, em alternativa, profissional).
        /// </summary>
        private static string GetNomeUtilizador(UserIdentity user)
        {
            int anoLetivo = new AnoLectivoService().GetAnoLectivoActivo(1);
            var mservice = new MatriculaService();
            var compService = new InovarServices.GLOBAL_.ComportamentoAlunoService();
            // Children are tried in order and the first non-blank guardian name wins. If no child
            // yields one, the result is an empty string, not null.
            foreach (var a in user.Alunos.Where(x => x.IsEE))
            {
                var app = InovarMais.Core.Shared.AppItem.BasicoSecundario;
                int idMatricula = mservice.GetPKMatricula(a.idAluno, anoLetivo);
                // The professional enrolment lookup is used only when no basic/secondary enrolment
                // exists and the installation has the professional subsystem.
                if (idMatricula <= 0 && InovarServices.SubSistema.TemProfissional(false))
                {
                    app = InovarMais.Core.Shared.AppItem.Profissional;
                    idMatricula = new InovarProfissionalDAL.DAL.MatriculaService().DaIDMatriculaAlunoAnoLectivo(a.idAluno, anoLetivo, true);
                }
                if (idMatricula > 0)
                {
                    var enc = compService.DaDadosEncarregadoEducacaoDaMatricula(app, idMatricula);
                    if (enc != null && !string.IsNullOrWhiteSpace(enc.Nome)) return enc.Nome.Trim();
                }
            }
            return "";
        }

        /// <summary>
        /// Indica se o grupo de destino corresponde ao código do agrupamento desta escola.
        /// </summary>
        private static bool GrupoDestinoEhONosso(string grupoDestino)
        {
            var idAgrupamento = GetIdAgrupamento();
            // Both values are trimmed and compared case-insensitively. A blank value on either
            // side is always "not ours".
            return !string.IsNullOrWhiteSpace(grupoDestino) && !string.IsNullOrWhiteSpace(idAgrupamento)
                && string.Equals(grupoDestino.Trim(), idAgrupamento.Trim(), System.StringComparison.OrdinalIgnoreCase);
        }

        private static string GetIdAgrupamento()
        {
            var escLS = new InovarServices.GLOBAL_.EscolaService();
            var dadosEscola = escLS.Get_DadosEscola(1);
            return dadosEscola.CodigoEscola;
        }
        #endregion

        #region Login de EE a partir da ligação vinda da plataforma de destino (SSO)

        /// <summary>
        /// Código de acesso de EE tem formato "EE_{idUtilizador}" (ver GetUserId).
        /// Devolve um UserIdentity preparado para SetLogin(), ou null se o utilizador não existir
        /// ou não tiver educandos com matrícula ativa.
        /// </summary>
        public UserIdentity CheckAutoLogin(string login)
        {
            try
            {
                // The prefix check is ordinal and case-sensitive, so "ee_5" is rejected. The
                // numeric part must parse to a positive integer, for example "EE_42" becomes 42.
                if (login == null || !login.StartsWith("EE_", System.StringComparison.Ordinal)) return null;
                int idUser = UtilService.CInteger(login.Substring("EE_".Length), 0);
                if (idUser <= 0) return null;

                var user = InovarServices.UtilzadoresService.GetUserDataById(idUser);
                if (user == null)
                {
                    LogSSO("auto-login", "Utilizador " + login + " inexistente ou inativo no Consulta.", null, null);
                    return null;
                }

                // Permissions with idAluno 0 are stripped before the emptiness check, so a user
                // holding only such entries is refused.
                user.PermissoesAlunos.RemoveAll(x => x.idAluno == 0);
                if (!user.PermissoesAlunos.Any())
                    return null;

                UserIdentity identity = new UserIdentity
                {
                    IdUser = user.UserId,
                    AlunoId = 0,
                    IsAdmin = false,
                    IsInovar = false,
                    UserName = user.UserLogin,
                    IsValid = true,
                    IsAcesso = true,
                    Claims = System.Web.Security.Roles.GetRolesForUser(user.UserLogin)
                };

                // Só entram os educandos com matrícula nos anos ativos.
                var children = user.PermissoesAlunos.FindAll(x => ConsultaAlunos.Models.Aluno.Matricula.TemMatriculaNosAnosAtivos(x.idAluno));

                // Only children enrolled in an active year are attached. The user must still be
                // guardian (IsEE) of at least one of them to be logged in.
                identity.SetAlunos(children);
                if (identity.Alunos == null || !identity.Alunos.Any(x => x.IsEE))
                {
                    LogSSO("auto-login", "Utilizador " + user.UserLogin + " sem aluno com matrícula ativa como Encarregado de Educação.", user.UserLogin, null);
                    return null;
                }

                return identity;
            }
            catch (System.Exception ex)
            {
                // Any failure is logged and converted to null. Callers only ever see "no user",
                // never an exception.
                LogSSO("auto-login", Detalhe(RespostaErro(ex)));
                return null;
            }
        }

        private LoginController.Auth ValidateAutoLogin(string selfHost, string ip, string token)
        {
            // The format is checked before the try block, so a malformed token fails without a
            // diagnostic payload and without contacting the platform.
            ValidarFormatoToken(token);
            EduConnectClientProxy.CheckAutoLoginTokenResult tokenResult = null;
            UserIdentity identity = null;
            // etapa is advanced before each remote step, so the exception message names the step
            // that failed: check, local user, or finalize.
            string etapa = "check";
            try
            {
                tokenResult = EduConnectClientProxy.Instance.CheckAutoLoginToken(selfHost, "anonymous", token);
                if (tokenResult == null || string.IsNullOrWhiteSpace(tokenResult.TargetUserExternalId)) throw new System.Exception("Token de login automático inválido.");
                etapa = "utilizador local";
                identity = CheckAutoLogin(tokenResult.TargetUserExternalId);
                if (identity == null) throw new System.Exception("Utilizador não encontrado.");
                etapa = "finalize";
                // The token is finalized only after the local user has been resolved. A token
                // whose user does not exist locally is therefore left unfinalized.
                EduConnectClientProxy.Instance.FinalizeAutoLoginToken(selfHost, tokenResult.TargetUserExternalId, token);
            }
            catch (System.Exception ex)
            {
                throw new ErroSSOException(etapa + ": " + ex.Message, new
                {
                    etapa = "auto-login",
                    passo = etapa,
                    origem = EduConnectClientProxy.OrigemEfetiva(selfHost),
                    grupoConsulta = GetIdAgrupamento(),
                    token = tokenResult,
                    utilizadorLocal = identity != null ? identity.UserName : null,
                    associacoes = tokenResult != null && !string.IsNullOrWhiteSpace(tokenResult.TargetUserExternalId) ? EstadoAssociacoes(selfHost, tokenResult.TargetUserExternalId, identity) : null
                }, ex);
            }
            // The local session and JWT are built only after the platform has accepted
            // finalization.
            return BuildAutoLoginAuth(identity, ip, token);
        }

        private string FinalizeSync(string selfHost, UserIdentity user, string token)
        {
            ValidarFormatoToken(token);
            var group = GetUserId(user);
            // Non-guardians are rejected with a dedicated exception before any remote call. The
            // route maps this exception to 403 instead of the generic 400.
            if (string.IsNullOrWhiteSpace(group)) throw new ContaNaoEEException();

            EduConnectClientProxy.CheckSyncTokenResult tokenResult = null;
            string etapa = "check";
            try
            {
                tokenResult = EduConnectClientProxy.Instance.CheckSyncToken(selfHost, group, token);
                if (tokenResult == null) throw new System.Exception("Token de sincronização inválido.");
                etapa = "finalize";
                EduConnectClientProxy.Instance.FinalizeSyncToken(selfHost, group, token);
            }
            catch (System.Exception ex)
            {
                // Diagnóstico best-effort: confirma se o token ainda é reconhecido pela plataforma
                // e junta o estado das associações.
                object tokenAindaVisivel;
                // The token is re-checked after the failure. If it still validates, the failure
                // happened before it was consumed, which is recorded in the diagnostic.
                try { EduConnectClientProxy.Instance.CheckSyncToken(selfHost, group, token); tokenAindaVisivel = "ainda válido (não foi consumido)"; }
                catch (System.Exception tokenEx) { tokenAindaVisivel = "inválido/consumido: " + tokenEx.Message; }
                throw new ErroSSOException(etapa + ": " + ex.Message, new
                {
                    etapa = "sync",
                    passo = etapa,
                    origem = EduConnectClientProxy.OrigemEfetiva(selfHost),
                    grupoConsulta = GetIdAgrupamento(),
                    utilizadorEE = group,
                    utilizadorLocal = user.UserName,
                    token = tokenResult,
                    tokenAoFinalizar = tokenAindaVisivel,
                    associacoes = EstadoAssociacoes(selfHost, group, user)
                }, ex);
            }
            return "ok";
        }

        private LoginController.Auth BuildAutoLoginAuth(UserIdentity identity, string ip, string token)
        {
            LoginController.Auth authLog = LoginController.SetLogin(identity, ip, token);
            // The access token is created from the Auth returned by SetLogin, so it must run after
            // SetLogin has filled it.
            authLog.token = JWTCheck.CreateAccessToken(authLog);
            return authLog;
        }

        internal static bool EhEncarregadoEducacao(UserIdentity user)
        {
            // A user must be an access (IsAcesso) account with at least one child flagged IsEE. A
            // null user returns false.
            if (user != null && user.IsAcesso && user.Alunos != null)
                return user.Alunos.Any(x => x.IsEE);
            return false;
        }

        /// <summary>
        /// Na página de ligação vinda da plataforma de destino, recusa o login de quem não é Encarregado de Educação.
        /// </summary>
        internal static bool RecusarLoginLigacao(UserIdentity identity, string ip)
        {
            // The check only refuses when SSO is active for this school and the identity exists
            // but is not a guardian. In every other case the login proceeds.
            if (identity == null || !SSOAtivo() || EhEncarregadoEducacao(identity)) return false;
            LogSSO("login", "Login na página de ligação vinda do SIGA recusado: não é Encarregado de Educação.", identity.UserName, ip);
            return true;
        }

        private string GetUserId(UserIdentity user)
        {
            // The "EE_{id}" form is the external user id shared with the partner platform.
            // CheckAutoLogin parses the same form back.
            if (EhEncarregadoEducacao(user))
                return string.Format("EE_{0}", user.IdUser);
            return null;
        }

        public List<EduConnectClientProxy.GetOtherPlatformsResult> GetAplicacoes(string selfHost, UserIdentity user, int idAluno)
        {
            try
            {
                if (user == null) return new List<EduConnectClientProxy.GetOtherPlatformsResult>();
                var idUser = GetUserId(user);
                if (string.IsNullOrWhiteSpace(idUser)) return new List<EduConnectClientProxy.GetOtherPlatformsResult>();
                // Per-child lookups use their own cache entry, separate from the all-children
                // entry.
                return ObterPlataformas(selfHost, idUser, user, idAluno).Plataformas;
            }
            catch (System.Exception ex)
            {
                LogSSO("aplicacoes", "Erro ao obter as plataformas: " + ex.Message, user != null ? user.UserName : null, null);
                return new List<EduConnectClientProxy.GetOtherPlatformsResult>();
            }
        }

        public string GetRedirectUrl(string selfHost, UserIdentity user, RedirectPayload payload)
        {
            var idUser = GetUserId(user);
            if (string.IsNullOrWhiteSpace(idUser)) throw new System.Exception("Utilizador sem acesso às aplicações parceiras.");

            // With an existing account, an auto-login token is requested, and TargetUserAccountId
            // is then mandatory. Without an account, a sync token is requested to link one.
            if (payload.HasAccount)
            {
                if (!payload.TargetUserAccountId.HasValue) throw new System.Exception("Conta de destino em falta.");
                return EduConnectClientProxy.Instance.GenerateAutoLoginToken(selfHost, idUser, new EduConnectClientProxy.AutoLoginGenerateTokenParam
                {
                    TargetPlatformClientId = payload.TargetPlatformClientId,
                    TargetUserAccountId = payload.TargetUserAccountId.Value
                });
            }

            var idAgrupamento = GetIdAgrupamento();
            return EduConnectClientProxy.Instance.GenerateSyncToken(selfHost, idUser, new EduConnectClientProxy.SyncGenerateTokenParam
            {
                SourceExternalGroupExternalId = idAgrupamento,
                SourceExternalUserName = GetNomeUtilizador(user),
                TargetPlatformClientId = payload.TargetPlatformClientId,
                TargetExternalGroupId = payload.TargetExternalGroupId
            });
        }

        /// <summary>
        /// Corpo do pedido de finalização da sincronização de conta.
        /// </summary>
        public class SyncFinalizePayload
        {
            public string Token { get; set; }
        }

        /// <summary>
        /// Fluxo e token a validar; os dados do utilizador são obtidos a partir do token.
        /// </summary>
        public class ValidatePayload
        {
            public string Flow { get; set; }
            public string Token { get; set; }
        }

        /// <summary>
        /// Plataforma/grupo de destino escolhidos. Com HasAccount, é pedido um token de login automático
        /// para TargetUserAccountId; sem conta, um token de sincronização.
        /// </summary>
        public class RedirectPayload
        {
            public System.Guid TargetPlatformClientId { get; set; }
            public System.Guid TargetExternalGroupId { get; set; }
            public System.Nullable<System.Guid> TargetUserAccountId { get; set; }
            public bool HasAccount { get; set; }
        }

        #endregion

        /// <summary>
        /// Exceção de uma etapa do SSO, com o diagnóstico a gravar no log (ver RespostaErro).
        /// </summary>
        private class ErroSSOException : System.Exception
        {
            public object Diagnostico { get; private set; }
            public ErroSSOException(string mensagem, object diagnostico, System.Exception inner) : base(mensagem, inner) { Diagnostico = diagnostico; }
        }

        /// <summary>Só EE tem conta sincronizável.</summary>
        private class ContaNaoEEException : System.Exception { public ContaNaoEEException() : base("Só é possível sincronizar contas de Encarregado de Educação.") { } }

        public InovarSSOController()
        {
            Get["api/inovarsso/aplicacoes/{alunoId:int}"] = p =>
            {
                // When SSO is off, this returns an empty list even before authentication, so the
                // client sees "no platforms" instead of an error.
                if (!SSOAtivo()) return Response.AsJson(new List<EduConnectClientProxy.GetOtherPlatformsResult>());
                this.RequiresAuthentication();
                var user = (UserIdentity)Context.CurrentUser;
                int alunoId = (int)p.alunoId;
                var selfHost = Request.Url.SiteBase;
                return Response.AsJson(GetAplicacoes(selfHost, user, alunoId));
            };

            Post["api/inovarsso/redirect"] = p =>
            {
                // When SSO is off, the route answers 404 before authentication, as if it did not
                // exist.
                if (!SSOAtivo()) return HttpStatusCode.NotFound;
                this.RequiresAuthentication();
                var user = (UserIdentity)Context.CurrentUser;
                var selfHost = Request.Url.SiteBase;
                var payload = this.Bind<RedirectPayload>();
                try
                {
                    var redirect = GetRedirectUrl(selfHost, user, payload);
                    return Response.AsJson(redirect);
                }
                catch (System.Exception ex)
                {
                    LogSSO("redirect", Detalhe(RespostaErro(ex)), user.UserName, LoginController.GetCallerIP(Context));
                    // The client always receives the same generic message. The real cause and
                    // diagnostic go only to the log.
                    return Response.AsJson(MensagemGenerica, HttpStatusCode.BadRequest);
                }
            };

            Post["api/inovarsso/validate"] = p =>
            {
                var selfHost = Request.Url.SiteBase;
                var ip = LoginController.GetCallerIP(Context);
                // This route has no authentication requirement: the token itself identifies the
                // user.
                if (!SSOAtivo()) return HttpStatusCode.NotFound;
                var payload = this.Bind<ValidatePayload>();
                try
                {
                    // "auto-login" is the only flow accepted. Any other value gets the generic 400
                    // without being logged.
                    if (payload.Flow == "auto-login")
                        return Response.AsJson(ValidateAutoLogin(selfHost, ip, payload.Token));
                    return Response.AsJson(MensagemGenerica, HttpStatusCode.BadRequest);
                }
                catch (System.Exception ex)
                {
                    LogSSO("validate", Detalhe(RespostaErro(ex)), null, ip);
                    return Response.AsJson(MensagemGenerica, HttpStatusCode.BadRequest);
                }
            };

            Post["api/inovarsso/sync/finalize"] = p =>
            {
                if (!SSOAtivo()) return HttpStatusCode.NotFound;
                this.RequiresAuthentication();
                var user = (UserIdentity)Context.CurrentUser;
                var selfHost = Request.Url.SiteBase;
                var payload = this.Bind<SyncFinalizePayload>();
                try
                {
                    return Response.AsJson(FinalizeSync(selfHost, user, payload.Token));
                }
                catch (ContaNaoEEException cne)
                {
                    LogSSO("finalize", cne.Message, user.UserName, LoginController.GetCallerIP(Context));
                    // A fixed message key is returned instead of text, so the client can show its
                    // own guardian-only message.
                    return Response.AsJson(new { messageKey = "NAO_EE" }, HttpStatusCode.Forbidden);
                }
                catch (System.Exception ex)
                {
                    LogSSO("finalize", Detalhe(RespostaErro(ex)), user.UserName, LoginController.GetCallerIP(Context));
                    return Response.AsJson(MensagemGenerica, HttpStatusCode.BadRequest);
                }
            };
        }
    }
}
