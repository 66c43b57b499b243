using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
namespace ConsultaAlunos.Controllers.InovarSSO.EduConnectHelpers
{
    /// <summary>
    /// Opções de configuração para aceder à API do Edu-Connect.
    /// </summary>
    public class EduConnectClientOptions
    {
        /// <summary>
        /// Endereço base da API.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Tempo máximo em segundos que o servidor tem para responder a cada pedido.
        /// </summary>
        public int TimeoutSeconds { get; set; }

        /// <summary>
        /// Identificador associado à sua instituição/plataforma, atribuído pela
        /// equipa de desenvolvimento do produto Edu-Connect aquando da
        /// integração da plataforma do cliente neste produto.
        /// </summary>
        public Guid PlatformId { get; set; }

        /// <summary>
        /// Segredo associado à sua instituição/plataforma e atribuído pela
        /// equipa de desenvolvimento do produto Edu-Connect aquando da
        /// integração da plataforma do cliente neste produto.
        /// </summary>
        public string ClientSecret { get; set; }

        /// <summary>
        /// Versão da API a ser utilizada neste cliente.
        /// </summary>
        public int Version { get; set; }
    }

    /// <summary>
    /// Cliente HTTP sobre `HttpClient` para a API do Edu-Connect.
    /// </summary>
    public class EduConnectClientProxy
    {
        /// <summary>
        /// Construtor do tipo.
        /// </summary>
        public EduConnectClientProxy(EduConnectClientOptions options)
        {
            // The options object is kept by reference and read again on every token request, so
            // changes made to it after construction affect PlatformId and ClientSecret but not the
            // base address, timeout or version.
            this._options = options;
            this._http = new HttpClient
            {
                BaseAddress = new Uri(_options.Url.TrimEnd('/') + "/"),
                Timeout = TimeSpan.FromSeconds(_options.TimeoutSeconds)
            };
            // Version 1 gives "v1", which prefixes every API path and is placed inside the token
            // path.
            _apiVersion = $"v{this._options.Version}";
        }

        private static readonly EduConnectClientOptions _defaultOptions = new EduConnectClientOptions()
        {
            Url = System.Configuration.ConfigurationManager.AppSettings["EduConnect.Url"] ?? "https://educonnect.edubox.pt/API",
            Version = 1,
            TimeoutSeconds = 100,
            PlatformId = Guid.Parse("00000000-0000-0000-0000-000000000000"),
            ClientSecret = "CLIENT_SECRET_PLACEHOLDER"
        };

        private static EduConnectClientProxy _instance;

        /// <summary>
        /// Instância singleton do cliente (criada com opções padrão).
        /// </summary>
        public static EduConnectClientProxy Instance
        {
            get
            {
                if (_instance == null)
                {
                    // The instance is created on first access with the static default options, and
                    // every later access returns that same object.
                    _instance = new EduConnectClientProxy(_defaultOptions);
                }
                return _instance;
            }
        }

        /// <summary>
        /// This semaphore allows at most one token request at a time for this instance, so
        /// concurrent callers holding an expired token trigger a single fetch.
        /// </summary>
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        private readonly HttpClient _http;
        /// <summary>
        /// The cached token is shared by every call made through this instance. It is replaced only
        /// inside the lock, and it is cleared without taking the lock.
        /// </summary>
        private GetTokenResponse _token;
        private readonly EduConnectClientOptions _options;
        private readonly string _apiVersion;

        /// <summary>
        /// Obtém um token de acesso, reutilizando-o enquanto for válido.
        /// </summary>
        private async Task<string> GetTokenAsync(string selfHost)
        {
            // fast path + lock para evitar múltiplos pedidos de token em concorrência
            var snapshot = _token;
            // The cached token is read once into a local variable, so the check and the return use
            // the same object even if another thread replaces or clears the field in between.
            if (snapshot != null && !snapshot.HasExpired())
            {
                return snapshot.AccessToken;
            }

            // The semaphore is not reentrant, so nothing called between this wait and the release
            // may call GetTokenAsync again.
            await _lock.WaitAsync().ConfigureAwait(false);
            try
            {
                // re-check after acquiring the lock
                snapshot = _token;
                // A caller that waited here may find that the previous lock holder already stored
                // a fresh token. In that case it is returned without another network request.
                if (snapshot != null && !snapshot.HasExpired())
                {
                    return snapshot.AccessToken;
                }

                // The token path starts with the platform id and is not prefixed by the API
                // version. For example, version 1 gives "{PlatformId}/oauth2/v1/token".
                var url = $"{_options.PlatformId}/oauth2/{_apiVersion}/token";
                var request = new HttpRequestMessage(HttpMethod.Post, url);

                // selfHost has already been through OrigemEfetiva when this is reached from
                // SendCoreAsync.
                request.Headers.Add("Origin", selfHost);

                request.Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "client_id",     "" },
                    { "client_secret", _options.ClientSecret },
                    { "grant_type",    "client_credentials" }
                });

                var response = await _http.SendAsync(request).ConfigureAwait(false);

                // If the token request fails, this throws, and the cached token stays as it was,
                // either null or expired. The next call will therefore try again.
                await EnsureSuccessStatusCode(response).ConfigureAwait(false);

                string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                // remember when this token should stop being used (with a 30 second
                // safety margin), so expiry can be detected without a network round-trip
                var token = JsonConvert.DeserializeObject<GetTokenResponse>(content);

                // A worked example: an ExpiresIn of 3600 gives an ExpiresAt of now plus 3570
                // seconds. An ExpiresIn of 30 or less puts ExpiresAt at or before now, so that
                // token is treated as expired on the next call and a new one is requested each
                // time.
                token.ExpiresAt = DateTimeOffset.UtcNow.AddSeconds(token.ExpiresIn - 30);
                _token = token;

                return token.AccessToken;
            }
            finally
            {
                // The release is in finally so that a failed or thrown token request does not
                // leave the semaphore held and block every later caller.
                _lock.Release();
            }
        }

        /// <summary>
        /// Descarta o token em cache. Deve ser chamado sempre que o servidor
        /// responde com `401 Unauthorized`, pois pode ter invalidado o token
        /// antes do respetivo `ExpiresAt` local.
        /// </summary>
        private void InvalidateToken()
        {
            // After this, the next GetTokenAsync call always goes to the server.
            _token = null;
        }

        private static async Task EnsureSuccessStatusCode(HttpResponseMessage responseMessage)
        {
            // copy of `HttpResponseMessage.EnsureSuccessStatusCode()` from `System.Net.Http` namespace but appending the response body to the exception message
            if (!responseMessage.IsSuccessStatusCode)
            {
                // This produces text such as "Response status code does not indicate success: 401
                // (Unauthorized)."
                string message = $"Response status code does not indicate success: {(int)responseMessage.StatusCode} ({responseMessage.StatusCode}).";
                // A body of at most two bytes is not read; two bytes covers, for example, a JSON
                // empty string `""`. When no Content-Length is reported, the body is always read.
                if (!responseMessage.Content.Headers.ContentLength.HasValue || responseMessage.Content.Headers.ContentLength > 2)
                {
                    string requestBody = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!string.IsNullOrWhiteSpace(requestBody))
                    {
                        message += " RequestErrorMessage: ";
                        // A body wrapped in double quotes, such as a JSON string "\"Invalid
                        // token\"", is shown as Invalid token. Only the outer quotes are removed;
                        // escape sequences inside are left as they are.
                        if (requestBody.Length >= 2 && requestBody[0] == '"' && requestBody[requestBody.Length - 1] == '"')
                        {
                            message += requestBody.Substring(1, requestBody.Length - 2);
                        }
                        else
                        {
                            message += requestBody;
                        }
                    }
                }

                // The exception carries only the message. The response and its status code are not
                // attached to it.
                throw new HttpRequestException(message);
            }
        }

        /// <summary>
        /// This currently returns its input unchanged. Every outgoing request passes its Origin
        /// through here.
        /// </summary>
        public static string OrigemEfetiva(string selfHost)
        {
            // single point where the "Origin" used for requests can be forced
            return selfHost;
        }

        /// <summary>
        /// Envia um pedido anexando o token de acesso e o `Origin` configurado.
        /// </summary>
        private async Task<HttpResponseMessage> SendCoreAsync(string selfHost, HttpRequestMessage request, int attempt)
        {
            // see comment on `OrigemEfetiva` for more details
            selfHost = OrigemEfetiva(selfHost);

            // A token is fetched on every attempt, so a retry after InvalidateToken asks the
            // server for a new one.
            var accessToken = await GetTokenAsync(selfHost).ConfigureAwait(false);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            // This runs after the token is obtained and before the send. An empty or null selfHost
            // leaves the Origin header unset.
            await SetRequestHeaders(request, selfHost).ConfigureAwait(false);

            // keep the original relative URL (without the API base address) so the
            // request can be rebuilt for a retry without re-appending the BaseAddress
            var originalRelativeUrl = request.RequestUri;

            var response = await _http.SendAsync(request).ConfigureAwait(false);

            // Server rejected the (possibly stale) token
            if ((response.StatusCode == HttpStatusCode.Unauthorized) && (attempt < 3))
            {
                // The cached token is cleared before retrying; without this, GetTokenAsync would
                // return the same rejected token while its local ExpiresAt is still in the future.
                InvalidateToken();

                // HttpRequestMessage cannot be re-sent after SendAsync, so it is cloned
                var retryRequest = await CloneRequestAsync(request, originalRelativeUrl).ConfigureAwait(false);
                // Authorization and Origin are not copied by the clone. They are set again by this
                // recursive call.
                return await SendCoreAsync(selfHost, retryRequest, attempt + 1).ConfigureAwait(false);
            }

            // Every non-success status other than a retried 401 throws here with the response body
            // in the message, so callers only ever receive a successful response.
            await EnsureSuccessStatusCode(response).ConfigureAwait(false);
            return response;
        }

        private async Task SendAsync(string selfHost, HttpRequestMessage request)
        {
            // The response body is ignored, but a failure status still throws.
            await SendCoreAsync(selfHost, request, attempt: 1).ConfigureAwait(false);
        }

        private async Task<T> SendAsync<T>(string selfHost, HttpRequestMessage request)
        {
            var response = await SendCoreAsync(selfHost, request, attempt: 1).ConfigureAwait(false);
            // An explicit Content-Length of 0 returns default(T), which is null for the string,
            // list and result types used here.
            if (response.Content.Headers.ContentLength == 0)
            {
                return default(T);
            }

            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(content))
            {
                // When T is string, the body must be a JSON string literal such as "\"abc\"". A
                // bare unquoted token would fail to deserialize.
                return JsonConvert.DeserializeObject<T>(content);
            }
            return default(T);
        }

        /// <summary>
        /// Obtém as plataformas do mesmo tipo externo "parent" nas quais um determinado escopo do utilizador é "own"
        /// </summary>
        /// <param name="selfHost">URL da origem do pedido, repetida no cabeçalho Origin</param>
        /// <param name="idUser">Id interno do utilizador da sua área de gestão</param>
        /// <param name="schoolMISICodesConcat">X separados por "," do tipo externo "manager/school", os DICOG.</param>
        /// <returns>Lista, possivelmente vazia, de <see cref="GetOtherPlatformsResult"/></returns>
        public List<GetOtherPlatformsResult> GetOtherPlatforms(string selfHost, string idUser, string schoolMISICodesConcat)
        {
            // This blocks the calling thread until the request completes. GetResult rethrows the
            // original exception instead of wrapping it in an AggregateException.
            return GetOtherPlatformsAsync(selfHost, idUser, schoolMISICodesConcat).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Obtém as plataformas do mesmo tipo externo "parent" nas quais um determinado escopo do utilizador é "own"
        /// </summary>
        /// <param name="selfHost">URL da origem do pedido, repetida no cabeçalho Origin</param>
        /// <param name="idUser">Id interno do utilizador da sua área de gestão</param>
        /// <param name="schoolMISICodesConcat">X separados por "," do tipo externo "manager/school", os DICOG.</param>
        /// <returns>Lista, possivelmente vazia, de <see cref="GetOtherPlatformsResult"/></returns>
        public Task<List<GetOtherPlatformsResult>> GetOtherPlatformsAsync(string selfHost, string idUser, string schoolMISICodesConcat)
        {
            // schoolMISICodesConcat is sent as one escaped query value. For example "a,b" becomes
            // "?schoolMISICodes=a%2Cb".
            return SendAsync<List<GetOtherPlatformsResult>>(selfHost,
                BuildGetMessageWithHeaders(
                    url: $"{_apiVersion}/platform/others",
                    idUser: idUser,
                    queryParams: new[] { Tuple.Create<string, string>("schoolMISICodes", schoolMISICodesConcat), })
            );
        }


        /// <summary>
        /// Gera um token de sincronização entre utilizadores do mesmo tipo externo "groupable user"
        /// </summary>
        /// <param name="selfHost">URL da origem do pedido, repetida no cabeçalho Origin</param>
        /// <param name="idUser">Id interno do utilizador da sua área de gestão</param>
        /// <param name="payload">Parâmetros necessários à geração do token de sincronização</param>
        public string GenerateSyncToken(string selfHost, string idUser, SyncGenerateTokenParam payload)
        {
            return GenerateSyncTokenAsync(selfHost, idUser, payload).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gera um token de sincronização entre utilizadores do mesmo tipo externo "groupable user"
        /// </summary>
        /// <param name="selfHost">URL da origem do pedido, repetida no cabeçalho Origin</param>
        /// <param name="idUser">Id interno do utilizador da sua área de gestão</param>
        /// <param name="payload">Parâmetros necessários à geração do token de sincronização</param>
        public Task<string> GenerateSyncTokenAsync(string selfHost, string idUser, SyncGenerateTokenParam payload)
        {
            return SendAsync<string>(selfHost,
                BuildPostMessageWithHeaders<SyncGenerateTokenParam>(
                    url: $"{_apiVersion}/sync",
                    idUser: idUser,
                    payload: payload)
            );
        }

        /// <summary>
        /// Valida se token de sincronização entre utilizadores do mesmo tipo externo "groupable user"
        /// </summary>
        /// <param name="selfHost">URL da origem do pedido, repetida no cabeçalho Origin</param>
        /// <param name="idUser">Id interno do utilizador da sua área de gestão</param>
        /// <param name="token">Identificador único do token</param>
        /// <returns>O conteúdo do token ou valor nulo caso o token não exista</returns>
        public CheckSyncTokenResult CheckSyncToken(string selfHost, string idUser, string token)
        {
            return CheckSyncTokenAsync(selfHost, idUser, token).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Valida se token de sincronização entre utilizadores do mesmo tipo externo "groupable user"
        /// </summary>
        /// <param name="selfHost">URL da origem do pedido, repetida no cabeçalho Origin</param>
        /// <param name="idUser">Id interno do utilizador da sua área de gestão</param>
        /// <param name="token">Identificador único do token</param>
        /// <returns>O conteúdo do token ou valor nulo caso o token não exista</returns>
        public Task<CheckSyncTokenResult> CheckSyncTokenAsync(string selfHost, string idUser, string token)
        {
            return SendAsync<CheckSyncTokenResult>(selfHost,
                BuildGetMessageWithHeaders(
                    url: $"{_apiVersion}/sync/{Uri.EscapeDataString(token)}",
                    idUser: idUser,
                    queryParams: null)
            );
        }

        /// <summary>
        /// Inicia o processo de sincronização se um dado token de sincronização for válido, alterando o seu estado em definitivo
        /// </summary>
        /// <param name="selfHost">URL da origem do pedido, repetida no cabeçalho Origin</param>
        /// <param name="idUser">Id interno do utilizador da sua área de gestão</param>
        /// <param name="token">Token de sincronização</param>
        public void FinalizeSyncToken(string selfHost, string idUser, string token)
        {
            FinalizeSyncTokenAsync(selfHost, idUser, token).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Inicia o processo de sincronização se um dado token de sincronização for válido, alterando o seu estado em definitivo
        /// </summary>
        /// <param name="selfHost">URL da origem do pedido, repetida no cabeçalho Origin</param>
        /// <param name="idUser">Id interno do utilizador da sua área de gestão</param>
        /// <param name="token">Token de sincronização</param>
        public Task FinalizeSyncTokenAsync(string selfHost, string idUser, string token)
        {
            // The request carries no body, and a successful response returns nothing to the
            // caller.
            return SendAsync(selfHost,
                BuildPostMessageWithHeaders(
                    url: $"{_apiVersion}/sync/{Uri.EscapeDataString(token)}/finalize",
                    idUser: idUser)
            );
        }

        /// <summary>
        /// Gera um token de autologin entre utilizadores do mesmo tipo externo "groupable user"
        /// </summary>
        /// <param name="selfHost">URL da origem do pedido, repetida no cabeçalho Origin</param>
        /// <param name="idUser">Id interno do utilizador da sua área de gestão</param>
        /// <param name="payload">Parâmetros necessários à geração do token de autologin</param>
        public string GenerateAutoLoginToken(string selfHost, string idUser, AutoLoginGenerateTokenParam payload)
        {
            return GenerateAutoLoginTokenAsync(selfHost, idUser, payload).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gera um token de autologin entre utilizadores do mesmo tipo externo "groupable user"
        /// </summary>
        /// <param name="selfHost">URL da origem do pedido, repetida no cabeçalho Origin</param>
        /// <param name="idUser">Id interno do utilizador da sua área de gestão</param>
        /// <param name="payload">Parâmetros necessários à geração do token de autologin</param>
        public Task<string> GenerateAutoLoginTokenAsync(string selfHost, string idUser, AutoLoginGenerateTokenParam payload)
        {
            return SendAsync<string>(selfHost,
                BuildPostMessageWithHeaders<AutoLoginGenerateTokenParam>(
                    url: $"{_apiVersion}/auto-login",
                    idUser: idUser,
                    payload: payload)
            );
        }

        /// <summary>
        /// Valida se token de autologin entre utilizadores do mesmo tipo externo "groupable user"
        /// </summary>
        /// <param name="selfHost">URL da origem do pedido, repetida no cabeçalho Origin</param>
        /// <param name="idUser">Id interno do utilizador da sua área de gestão</param>
        /// <param name="token">Identificador único do token</param>
        /// <returns>O conteúdo do token ou valor nulo caso o token não exista</returns>
        public CheckAutoLoginTokenResult CheckAutoLoginToken(string selfHost, string idUser, string token)
        {
            return CheckAutoLoginTokenAsync(selfHost, idUser, token).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Valida se token de autologin entre utilizadores do mesmo tipo externo "groupable user"
        /// </summary>
        /// <param name="selfHost">URL da origem do pedido, repetida no cabeçalho Origin</param>
        /// <param name="idUser">Id interno do utilizador da sua área de gestão</param>
        /// <param name="token">Identificador único do token</param>
        /// <returns>O conteúdo do token ou valor nulo caso o token não exista</returns>
        public Task<CheckAutoLoginTokenResult> CheckAutoLoginTokenAsync(string selfHost, string idUser, string token)
        {
            return SendAsync<CheckAutoLoginTokenResult>(selfHost,
                BuildGetMessageWithHeaders(
                    url: $"{_apiVersion}/auto-login/{Uri.EscapeDataString(token)}",
                    idUser: idUser,
                    queryParams: null)
            );
        }

        /// <summary>
        /// Inicia o processo de autologin se um dado token de autologin for válido, alterando o seu estado em definitivo
        /// </summary>
        /// <param name="selfHost">URL da origem do pedido, repetida no cabeçalho Origin</param>
        /// <param name="idUser">Id interno do utilizador da sua área de gestão</param>
        /// <param name="token">Token de autologin</param>
        public void FinalizeAutoLoginToken(string selfHost, string idUser, string token)
        {
            FinalizeAutoLoginTokenAsync(selfHost, idUser, token).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Inicia o processo de autologin se um dado token de autologin for válido, alterando o seu estado em definitivo
        /// </summary>
        /// <param name="selfHost">URL da origem do pedido, repetida no cabeçalho Origin</param>
        /// <param name="idUser">Id interno do utilizador da sua área de gestão</param>
        /// <param name="token">Token de autologin</param>
        public Task FinalizeAutoLoginTokenAsync(string selfHost, string idUser, string token)
        {
            return SendAsync(selfHost,
                BuildPostMessageWithHeaders(
                    url: $"{_apiVersion}/auto-login/{Uri.EscapeDataString(token)}/finalize",
                    idUser: idUser)
            );
        }


        private Task SetRequestHeaders(HttpRequestMessage request, string selfHost)
        {
            // definir a URL da "origem" para o cabeçalho Origin
            if (!string.IsNullOrEmpty(selfHost))
            {
                // The header is removed before it is added, so the Origin set here replaces any
                // earlier value instead of adding a second one.
                request.Headers.Remove("Origin");
                request.Headers.Add("Origin", selfHost);
            }

            // An already-completed task is returned so the method fits the awaited call site.
            return Task.FromResult(0);
        }

        private static void AddExternalUserIdHeader(HttpRequestMessage request, string idUser)
        {
            // Use TryAddWithoutValidation in case header is already there
            // (e.g. requests being retried or have their headers overwritten)
            request.Headers.TryAddWithoutValidation("X-External-User-Id", idUser ?? "");
        }

        private static HttpRequestMessage BuildPostMessageWithHeaders<T>(string url, string idUser, T payload)
        {
            // The payload is serialized with default Newtonsoft settings, so JSON property names
            // match the C# property names exactly.
            var content = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");
            var requestMessage = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
            AddExternalUserIdHeader(requestMessage, idUser);
            return requestMessage;
        }

        private static HttpRequestMessage BuildPostMessageWithHeaders(string url, string idUser)
        {
            // This is a POST with no content at all, so the retry clone also gets no content.
            var requestMessage = new HttpRequestMessage(HttpMethod.Post, url);
            AddExternalUserIdHeader(requestMessage, idUser);
            return requestMessage;
        }

        private static HttpRequestMessage BuildGetMessageWithHeaders(string url, string idUser, Tuple<string, string>[] queryParams)
        {
            // A null or empty queryParams array leaves the URL unchanged.
            if (queryParams != null && queryParams.Length > 0)
            {
                var sb = new StringBuilder(url);
                sb.Append('?');
                for (var paramIndex = 0; paramIndex < queryParams.Length; paramIndex++)
                {
                    if (paramIndex > 0)
                    {
                        sb.Append('&');
                    }
                    sb.Append(Uri.EscapeDataString(queryParams[paramIndex].Item1));
                    sb.Append('=');
                    // A null value produces "name=" with an empty value instead of dropping the
                    // parameter.
                    sb.Append(Uri.EscapeDataString(queryParams[paramIndex].Item2 ?? ""));
                }
                url = sb.ToString();
            }
            var requestMessage = new HttpRequestMessage(HttpMethod.Get, url);
            AddExternalUserIdHeader(requestMessage, idUser);
            return requestMessage;
        }

        private static async Task<HttpRequestMessage> CloneRequestAsync(HttpRequestMessage original, Uri originalRelativeUrl)
        {
            // The clone uses the relative URI captured before the send, so the HttpClient base
            // address is applied once again on the retry.
            var clone = new HttpRequestMessage(original.Method, originalRelativeUrl);

            // Copy `X-External-User-Id`
            IEnumerable<string> copyHeader = null;
            // Only the first value of X-External-User-Id is copied. Authorization and Origin are
            // deliberately left for SendCoreAsync to set.
            if (original.Headers.Contains("X-External-User-Id") && original.Headers.TryGetValues("X-External-User-Id", out copyHeader))
            {
                clone.Headers.Add("X-External-User-Id", copyHeader.First());
            }

            // Copy the content, if any, so the same payload is re-sent on retry
            if (original.Content != null)
            {
                // The body is copied as raw bytes so the retry sends the same payload as the first
                // attempt.
                var contentBytes = await original.Content.ReadAsByteArrayAsync();
                clone.Content = new ByteArrayContent(contentBytes);
                foreach (var header in original.Content.Headers)
                {
                    // TryAddWithoutValidation avoids failing on duplicates
                    clone.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            return clone;
        }

        // Internal classes
        private class GetTokenResponse
        {
            /// <summary>
            /// These JSON names map the snake_case fields of the token response onto the
            /// properties.
            /// </summary>
            [JsonProperty("access_token")]
            public string AccessToken { get; set; }
            [JsonProperty("token_type")]
            public string TokenType { get; set; }
            [JsonProperty("expires_in")]
            public int ExpiresIn { get; set; }

            /// <summary>
            /// Absolute point in time (in UTC) after which this token must be
            /// treated as expired, computed right after a successful retrieval
            /// as "now + ExpiresIn - safety margin".
            /// </summary>
            public DateTimeOffset ExpiresAt { get; set; }

            /// <summary>
            /// Indica se o token já passou o instante <see cref="ExpiresAt"/>.
            /// </summary>
            public bool HasExpired()
            {
                // The comparison is strict, so a token is still considered valid at the exact
                // instant ExpiresAt is reached.
                return DateTimeOffset.UtcNow > this.ExpiresAt;
            }
        }

        /// <summary>
        /// This type and the following public DTOs are bound by property name, using Newtonsoft's
        /// default case-insensitive matching on deserialization and the exact names on
        /// serialization.
        /// </summary>
        public class GetOtherPlatformsResult
        {
            public Guid PlatformId { get; set; }
            public string PlatformName { get; set; }
            public List<Account> Accounts { get; set; }
            public class Account
            {
                /// <summary>
                /// ID da plataforma destino (estrangeira)
                /// </summary>
                public Guid TargetPlatformClientId { get; set; }

                /// <summary>
                /// ID do grupo da plataforma destino (estrangeira) correspondente
                /// </summary>
                public Guid TargetExternalGroupId { get; set; }

                /// <summary>
                /// Nome do grupo da plataforma destino (estrangeira) correspondente
                /// </summary>
                public string TargetExternalGroupName { get; set; }

                /// <summary>
                /// Indica se o utilizador da sua área de gestão tem conta na plataforma destino (estrangeira)
                /// </summary>
                public bool HasAccount { get; set; }

                /// <summary>
                /// Id interno da conta de utilizador mantido na plataforma destino (estrangeira)
                /// </summary>
                public Guid? TargetUserAccountId { get; set; }

                /// <summary>
                /// Id interno do utilizador da sua área de gestão para o qual a conta na plataforma destino (estrangeira) foi criada
                /// </summary>
                public string TargetUserAccountExternalUserId { get; set; }

                /// <summary>
                /// Última data de sincronismo da conta no grupo e plataforma destino (estrangeira)
                /// </summary>
                public DateTimeOffset? TargetUserAccountSyncDate { get; set; }

                /// <summary>
                /// Lista dos códigos DICOG das escolas das quais o utilizador
                /// da sua área de gestão é gestor.
                /// </summary>
                public List<string> SchoolMISICodes { get; set; }

                /// <summary>
                /// URL a utilizar para consulta da informação relativa a um pedido de sincronização existente
                /// </summary>
                public string PendingSyncRequestUrl { get; set; }
            }
        }

        public class SyncGenerateTokenParam
        {
            /// <summary>
            /// ID externo do grupo da sua aplicação de gestão pertencente ao seu tipo externo "parent"
            /// e onde exista o utilizador que pretende sincronizar.
            /// </summary>
            public string SourceExternalGroupExternalId { get; set; }
            /// <summary>
            /// Nome do utilizador da sua aplicação de gestão que origina o pedido de sincronização
            /// </summary>
            public string SourceExternalUserName { get; set; }
            /// <summary>
            /// ID da plataforma destino (estrangeira)
            /// Deverá ser diferente do ID da plataforma de origem (sua).
            /// </summary>
            public Guid TargetPlatformClientId { get; set; }
            /// <summary>
            /// ID do grupo da plataforma destino (estrangeira) correspondente ao grupo da plataforma de origem (sua).
            /// </summary>
            public Guid TargetExternalGroupId { get; set; }
        }

        public class CheckSyncTokenResult
        {
            /// <summary>
            /// Nome da plataforma da sua aplicação de gestão onde se originou o pedido de sincronização
            /// </summary>
            public string SourcePlatformName { get; set; }
            /// <summary>
            /// Nome do cliente/instituição da plataforma da sua aplicação de gestão onde se originou o pedido de sincronização
            /// </summary>
            public string SourcePlatformClientName { get; set; }
            /// <summary>
            /// Nome do grupo da sua aplicação de gestão pertencente ao seu tipo externo "parent"
            /// e onde exista o utilizador que está a sincronizar.
            /// </summary>
            public string SourceExternalGroupExternalName { get; set; }
            /// <summary>
            /// ID externo do utilizador da plataforma da sua aplicação de gestão que iniciou o processo de sincronização
            /// </summary>
            public string SourceExternalUserId { get; set; }
            /// <summary>
            /// Nome do utilizador da plataforma da sua aplicação de gestão que iniciou o processo de sincronização
            /// </summary>
            public string SourceExternalUserName { get; set; }
            /// <summary>
            /// Nome da plataforma destino (estrangeira)
            /// </summary>
            public string TargetPlatformName { get; set; }
            /// <summary>
            /// Nome do cliente/instituição da plataforma destino (estrangeira)
            /// </summary>
            public string TargetPlatformClientName { get; set; }
            /// <summary>
            /// ID externo do grupo da plataforma destino (estrangeira) correspondente
            /// </summary>
            public string TargetExternalGroupExternalId { get; set; }
            /// <summary>
            /// Nome do grupo da plataforma destino (estrangeira) correspondente
            /// </summary>
            public string TargetExternalGroupExternalName { get; set; }
        }

        public class AutoLoginGenerateTokenParam
        {
            /// <summary>
            /// ID da plataforma destino (estrangeira)
            /// Deverá ser diferente do ID da plataforma de origem (sua).
            /// </summary>
            public Guid TargetPlatformClientId { get; set; }
            /// <summary>
            /// ID da conta na plataforma destino (estrangeira) para a qual deverá ser efetuado o auto-login.
            /// </summary>
            public Guid TargetUserAccountId { get; set; }
        }

        public class CheckAutoLoginTokenResult
        {
            /// <summary>
            /// Nome da plataforma da sua aplicação de gestão onde se originou o pedido de auto-login
            /// </summary>
            public string SourcePlatformName { get; set; }
            /// <summary>
            /// Nome do cliente/instituição da plataforma da sua aplicação de gestão onde se originou o pedido de auto-login
            /// </summary>
            public string SourcePlatformClientName { get; set; }
            /// <summary>
            /// Nome do tipo externo não "own" onde o utilizador está.
            /// </summary>
            public string SourceExternalGroupTypeName { get; set; }
            /// <summary>
            /// Nome do grupo da sua aplicação de gestão de um tipo externo não "own" e onde o utilizador está.
            /// </summary>
            public string SourceExternalGroupExternalName { get; set; }
            /// <summary>
            /// Nome do utilizador da plataforma da sua aplicação de gestão que iniciou o processo de auto-login
            /// </summary>
            public string SourceUserName { get; set; }
            /// <summary>
            /// Nome da plataforma destino (estrangeira)
            /// </summary>
            public string TargetPlatformName { get; set; }
            /// <summary>
            /// Nome do cliente/instituição da plataforma destino (estrangeira)
            /// </summary>
            public string TargetPlatformClientName { get; set; }
            /// <summary>
            /// Nome do tipo externo não "own" onde o utilizador está.
            /// </summary>
            public string TargetExternalGroupTypeName { get; set; }
            /// <summary>
            /// ID externo do grupo da plataforma destino (estrangeira) e de um tipo externo não "own" onde o utilizador está.
            /// </summary>
            public string TargetExternalGroupExternalId { get; set; }
            /// <summary>
            /// Nome do grupo da plataforma destino (estrangeira) e de um tipo externo não "own" onde o utilizador está.
            /// </summary>
            public string TargetExternalGroupExternalName { get; set; }
            /// <summary>
            /// ID externo do utilizador na plataforma destino (estrangeira)
            /// </summary>
            public string TargetUserExternalId { get; set; }
            /// <summary>
            /// Nome do utilizador na plataforma destino (estrangeira)
            /// </summary>
            public string TargetUserName { get; set; }
        }
    }
}
