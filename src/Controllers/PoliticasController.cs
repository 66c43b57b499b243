/*
 * Serves the privacy and usage policy pages. Each route reads its policy configuration and either
 * redirects to the configured external URL or renders the stored HTML into a shared view with a
 * fixed title. Before redirecting, IsSafeRedirectUrl requires an absolute http or https URL;
 * anything else gets a 400.
 */
using Nancy;
using System;

namespace ConsultaAlunos.Controllers
{
    public class PoliticasController : NoCacheNancyModule
    {
        public PoliticasController() : base()
        {
            Get["api/politica/privacidade"] = p =>
            {
                var config = new InovarServices.GLOBAL_.Politicas.PoliticasController().GetPrivacidade();
                // When LinkExterno is set, DocumentoHTML is ignored and only the URL matters.
                if (config.LinkExterno)
                {
                    if (!IsSafeRedirectUrl(config.URLExterno))
                        return HttpStatusCode.BadRequest;
                    return Response.AsRedirect(config.URLExterno);
                }
                var modelTitulo = new ModelPolitica()
                {
                    Titulo = "Politica de privacidade",
                    Html = config.DocumentoHTML
                };
                return View["app/views/politica.html", modelTitulo];
            };
            Get["api/politica/utilizacao"] = p =>
            {
                var config = new InovarServices.GLOBAL_.Politicas.PoliticasController().GetUtilizacao();
                if (config.LinkExterno)
                {
                    if (!IsSafeRedirectUrl(config.URLExterno))
                        return HttpStatusCode.BadRequest;
                    return Response.AsRedirect(config.URLExterno);
                }
                var modelTitulo = new ModelPolitica()
                {
                    Titulo = "Politica de utilização",
                    Html = config.DocumentoHTML
                };
                return View["app/views/politica.html", modelTitulo];
            };

        }

        private static bool IsSafeRedirectUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return false;

            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return false;

            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
        }

    }

    /// <summary>
    /// View model for app/views/politica.html, used by both policy routes with their own title.
    /// </summary>
    public class ModelPolitica
    {
        public string Titulo { get; set; }
        public string Html { get; set; }

    }
}
