// Stand-in for Nancy 1.x (NuGet serves none): the ASP.NET handler. Registered in Web.config as
// <add verb="*" path="*" type="Nancy.Hosting.Aspnet.NancyHttpRequestHandler, Nancy" />, it starts the
// application's bootstrapper on the first request and passes each request through the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;

namespace Nancy.Hosting.Aspnet
{
    public class NancyHttpRequestHandler : IHttpHandler
    {
        private static readonly object Gate = new object();
        private static INancyEngine engine;

        public bool IsReusable => true;

        public void ProcessRequest(HttpContext context)
        {
            var request = context.Request;
            var basePath = (request.ApplicationPath ?? "").TrimEnd('/');
            var path = request.Path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) ? request.Path.Substring(basePath.Length) : request.Path;
            var headers = request.Headers.AllKeys.ToDictionary(k => k, k => (IEnumerable<string>)request.Headers.GetValues(k), StringComparer.OrdinalIgnoreCase);
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            var url = new Url
            {
                Scheme = request.Url.Scheme,
                HostName = request.Url.Host,
                Port = request.Url.Port,
                BasePath = basePath,
                Path = path.Length == 0 ? "/" : path,
                Query = request.Url.Query,
            };

            var response = GetEngine().HandleRequest(new Request(request.HttpMethod, url, body, headers, request.UserHostAddress)).Response;

            var output = context.Response;
            output.TrySkipIisCustomErrors = true;
            output.StatusCode = (int)response.StatusCode;
            var contentType = response.ContentType ?? "";
            if (response.Headers.TryGetValue("Content-Type", out var headerType)) contentType = headerType;
            if (contentType.Length > 0)
            {
                var parts = contentType.Split(';').Select(p => p.Trim()).ToList();
                output.ContentType = parts[0];
                var charset = parts.FirstOrDefault(p => p.StartsWith("charset=", StringComparison.OrdinalIgnoreCase));
                if (charset != null) output.Charset = charset.Substring(8);
            }
            foreach (var header in response.Headers.Where(h => !h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)))
                output.AppendHeader(header.Key, header.Value);
            if (request.HttpMethod != "HEAD") response.Contents(output.OutputStream);
        }

        private static INancyEngine GetEngine()
        {
            if (engine != null) return engine;
            lock (Gate)
            {
                if (engine != null) return engine;
                // This stub looks only for concrete subclasses of DefaultNancyBootstrapper and
                // throws when it finds more than one, while Nancy's own locator scans for
                // INancyBootstrapper implementations.
                var candidates = AppAssemblies.ConcreteTypes(typeof(DefaultNancyBootstrapper)).ToList();
                if (candidates.Count > 1)
                    throw new InvalidOperationException("More than one Nancy bootstrapper: " + string.Join(", ", candidates.Select(t => t.FullName)));
                var bootstrapper = candidates.Count == 1 ? (DefaultNancyBootstrapper)Activator.CreateInstance(candidates[0]) : new DefaultNancyBootstrapper();
                bootstrapper.Initialise();
                return engine = bootstrapper.GetEngine();
            }
        }
    }
}
