/*
 * Tests the endpoints that return a link into the student app. Pedido fetches the link, takes the
 * id after "?request=" and asks the same host's api/blazorrequests route for the stored request.
 * The test then compares the registered Pagina and parameters, and expects 401 for another
 * student's enrolment.
 */
using System.Linq;
using System.Net;
using Nancy;
using Newtonsoft.Json.Linq;
using Xunit;
using HttpStatusCode = Nancy.HttpStatusCode;

namespace ConsultaAlunos.Tests
{
    /// <summary>The links into the student app (api/registodiario/url, api/atividadesextra/url, api/medidasdl54/url): each request is registered with the app.</summary>
    [Collection("database")]
    public class LigacoesAlunosTests
    {
        /// <summary>The request the link opens, as the student app gives it back.</summary>
        private static JObject Pedido(string path)
        {
            var url = JToken.Parse(Program.Send("GET", path, token: DadosAplicacaoTests.TokenAna()).Body).ToString();
            var id = url.Substring(url.IndexOf("?request=") + "?request=".Length);
            using (var client = new WebClient())
                return JObject.Parse(client.DownloadString(url.Substring(0, url.IndexOf('/', "http://".Length) + 1) + "api/blazorrequests/" + id));
        }

        /// <summary>
        /// Parameters are joined as Nome=Valor with commas, in the order the app stored them, so
        /// the assertions also check their order.
        /// </summary>
        private static string Parametros(JObject pedido) => string.Join(",", pedido["Parametros"].Select(p => $"{p["Nome"]}={p["Valor"]}"));

        [Fact]
        public void Links_RegisterThePageAndItsParametersWithTheStudentApp()
        {
            AgendaTests.Dados();
            var diario = Pedido("/api/registodiario/url/1/42");
            Assert.Equal("consulta/registodiario", (string)diario["Pagina"]);
            Assert.Equal("IdMatricula=1,IdRegisto=42", Parametros(diario));
            // Without the second route segment, IdRegisto is left out of the parameters.
            Assert.Equal("IdMatricula=1", Parametros(Pedido("/api/registodiario/url/1")));
            Assert.Equal("AnoLetivo=2024,IdMatricula=1,IdAluno=1,TipoEnsino=1", Parametros(Pedido("/api/atividadesextra/url/1/1/1")));
            Assert.Equal("IdMatricula=1,TipoEnsino=1", Parametros(Pedido("/api/medidasdl54/url/1/1")));

            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/registodiario/url/2", token: DadosAplicacaoTests.TokenAna()).Status);
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/atividadesextra/url/2/2/1", token: DadosAplicacaoTests.TokenAna()).Status);
            // The user's student with another student's enrolment.
            Assert.Equal(HttpStatusCode.Unauthorized, Program.Send("GET", "/api/atividadesextra/url/2/1/1", token: DadosAplicacaoTests.TokenAna()).Status);
        }
    }
}
