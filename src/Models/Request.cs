/*
 * Builds RestSharp clients for other applications and sends GET or POST requests to them. Each
 * base URL comes from the address list registered for AppItem.Alunos. Every request carries the
 * RequestAppKey header with the key LigacoesAutoService gives for sending from AppItem.Alunos to
 * the target app. When no client can be built, the Nancy-facing methods answer 200 with an empty
 * JSON array and Get<T> answers a fresh T, so callers see empty data rather than an error.
 */
using Nancy;
using Nancy.Elmah;
using RestSharp;
using RestSharp.Authenticators;
using System.Linq;
using System.Web;
using ConsultaAlunos.Controllers;
using i9.endpoint.api;
using InovarMais.Core.Shared;
using InovarMais.Core.Extensions;

namespace ConsultaAlunos.Models
{
    class Request
    {
        /// <summary>
        /// Header name under which every request here sends the key from GetMyKeyToSend.
        /// </summary>
        const string inovarHeaderKey = "RequestAppKey";

        /// <summary>
        /// The literal "[]" becomes a Response through Nancy's implicit string conversion, and the
        /// status is then set to 200.
        /// </summary>
        public static Response GetHybrid(NancyModule module, AppItem app, string resource)
        {
            var client = GetClient(app);
            if (client == null)
            {
                Response empty = "[]";
                empty.StatusCode = HttpStatusCode.OK;
                return empty;
            }

            var request = new RestRequest(resource, Method.GET);
            var key = LigacoesAutoService.GetMyKeyToSend(AppItem.Alunos, app);
            request.AddHeader(inovarHeaderKey, key);

            return module.RequestRest(client, request);
        }

        /// <summary>
        /// Deserialises the body straight into T. The new() constraint is what lets it return an
        /// empty T when the app has no client.
        /// </summary>
        public static T Get<T>(AppItem app, string resource) where T : new()
        {
            var client = GetClient(app);
            if (client == null)
            {
                return new T();
            }

            var request = new RestRequest(resource, Method.GET);
            var key = LigacoesAutoService.GetMyKeyToSend(AppItem.Alunos, app);
            request.AddHeader(inovarHeaderKey, key);

            // Returns whatever the deserialiser left in Data; no status code is checked here.
            var response = client.Execute<T>(request);
            return response.Data;
        }

        /// <summary>
        /// POST with a JSON body; as with GetHybrid, a missing client yields 200 with "[]".
        /// </summary>
        public static Response Post(NancyModule module, AppItem app, string resource, string json)
        {
            var client = GetClient(app);
            if (client == null)
            {
                Response empty = "[]";
                empty.StatusCode = HttpStatusCode.OK;
                return empty;
            }

            var request = new RestRequest(resource, Method.POST);
            client.Authenticator = new HttpBasicAuthenticator("", "");
            var key = LigacoesAutoService.GetMyKeyToSend(AppItem.Alunos, app);
            request.AddHeader(inovarHeaderKey, key);
            request.AddJson(json);

            return module.RequestRest(client, request);
        }

        /// <summary>
        /// Same as the other POST overload, except that the caller chooses the authenticator set on
        /// the client.
        /// </summary>
        public static Response Post(NancyModule module, AppItem app, string resource, string json, HttpBasicAuthenticator auth)
        {
            var client = GetClient(app);
            if (client == null)
            {
                Response empty = "[]";
                empty.StatusCode = HttpStatusCode.OK;
                return empty;
            }

            var request = new RestRequest(resource, Method.POST);
            var key = LigacoesAutoService.GetMyKeyToSend(AppItem.Alunos, app);
            request.AddHeader(inovarHeaderKey, key);

            client.Authenticator = auth;
            request.AddJson(json);

            return module.RequestRest(client, request);
        }
        
        /// <summary>
        /// Returns null for ApiLigacoesAssincronas and for any app without a usable URL. Every send
        /// method here checks for that null before building a request.
        /// </summary>
        public static RestClient GetClient(AppItem app)
        {
            if (app == AppItem.ApiLigacoesAssincronas)
            {
                return null;
            }
            string url = GetUrl(app);
            if (string.IsNullOrWhiteSpace(url))
            {
                return null;
            }

            return new RestClient(url);
        }

        public static string GetUrl(AppItem app)
        {
            var lAuto = new LigacoesAutoService();
            var enderecos = LigacoesAutoService.GetEnderecos(AppItem.Alunos);
            // Matches on the enum's numeric value. With duplicate AppId entries the first one
            // wins, and a null or empty URL counts as no address.
            var endereco = enderecos.lEnderecos.FirstOrDefault(x => x.AppId == (int)app);
            if (endereco == null || string.IsNullOrEmpty(endereco.URL))
            {
                return null;
            }

            return endereco.URL;
        }
    }
}
