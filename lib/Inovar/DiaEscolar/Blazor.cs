using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using InovarMais.Core.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace InovarMais.Core
{
    /// <summary>The addresses of the school's applications (appSettings "Ligacoes.{App}", by AppId).</summary>
    public partial class ApiEndPoint
    {
        /// <summary>The application's address; null when none is set.</summary>
        public string Get(AppItem app) =>
            i9.endpoint.api.LigacoesAutoService.GetEnderecos(AppItem.ConsultaAlunos).lEnderecos.FirstOrDefault(x => x.AppId == (int)app)?.URL;
    }
}

namespace i9.API.InovarAlunos.BlazorRequests
{
    /// <summary>A request for a page of the student app: the page and its typed parameters.</summary>
    public partial class BlazorRequestData
    {
        public partial class Parametro
        {
            public string Nome { get; set; }
            public string Valor { get; set; }
            public string Tipo { get; set; }
        }

        public string Pagina { get; set; }
        public List<Parametro> Parametros { get; set; } = new List<Parametro>();

        public BlazorRequestData(string pagina) { Pagina = pagina; }

        public void AddParameter(string nome, object valor, Type tipo) =>
            Parametros.Add(new Parametro { Nome = nome, Valor = Convert.ToString(valor, System.Globalization.CultureInfo.InvariantCulture), Tipo = tipo.FullName });
    }

    /// <summary>The student app's pages this portal links to.</summary>
    public static partial class Navigator
    {
        public static BlazorRequestData ConsultaRegistoDiario() => new BlazorRequestData("consulta/registodiario");

        public static BlazorRequestData ConsultaAtividadesExtra() => new BlazorRequestData("consulta/atividadesextra");

        public static BlazorRequestData ConsultaMedidasDL54() => new BlazorRequestData("consulta/medidasdl54");
    }

    /// <summary>Registers a request with the student app (POST api/blazorrequests) and gives the link that opens it.</summary>
    public static partial class Negotiator
    {
        public static string InitRequestAndGetURl(string urlAlunos, BlazorRequestData req, int sessionId)
        {
            if (string.IsNullOrWhiteSpace(urlAlunos)) throw new InvalidOperationException("O endereço da aplicação dos alunos não está definido.");
            var baseUrl = urlAlunos.TrimEnd('/') + "/";
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                var resposta = client.UploadString(baseUrl + "api/blazorrequests",
                    JsonConvert.SerializeObject(new { req.Pagina, req.Parametros, SessionId = sessionId }));
                return baseUrl + req.Pagina + "?request=" + Uri.EscapeDataString((string)JObject.Parse(resposta)["Id"]);
            }
        }
    }
}
