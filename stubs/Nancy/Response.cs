// Stand-in for Nancy 1.x (NuGet serves none): Response, the module's response formatter (AsJson, AsText,
// AsRedirect, FromStream), Negotiator, and the turning of any route result into a Response.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Nancy.Json;
using Nancy.Responses.Negotiation;
using Newtonsoft.Json;

namespace Nancy
{
    public class Response
    {
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
        public string ContentType { get; set; } = "text/html";
        public IDictionary<string, string> Headers { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Action<Stream> Contents { get; set; } = stream => { };

        public static implicit operator Response(HttpStatusCode statusCode) => new Response { StatusCode = statusCode };
        public static implicit operator Response(int statusCode) => new Response { StatusCode = (HttpStatusCode)statusCode };
        public static implicit operator Response(string contents) => Text(contents, "text/html; charset=utf-8");

        internal static Response Text(string text, string contentType) => new Response
        {
            ContentType = contentType,
            Contents = stream => { var bytes = Encoding.UTF8.GetBytes(text ?? ""); stream.Write(bytes, 0, bytes.Length); }
        };

        internal static Response Json(object model, HttpStatusCode statusCode)
        {
            // Nancy 1.x writes JSON with its own serializer, which camel-cases member names by
            // default; here Newtonsoft writes them with JsonSettings.Serializer, so property names
            // keep their casing.
            var response = Text(JsonConvert.SerializeObject(model, JsonSettings.Serializer), "application/json; charset=utf-8");
            response.StatusCode = statusCode;
            return response;
        }

        // What a route returned: a Response as is, a status code, a string as html, anything else as JSON.
        internal static Response FromResult(object result)
        {
            switch (result)
            {
                case Response response: return response;
                case Negotiator negotiator: return negotiator.ToResponse();
                case HttpStatusCode statusCode: return statusCode;
                case string text: return text;
                // Nancy would pass any other model through content negotiation on the Accept
                // header (view, JSON, XML and others); here it always becomes JSON with status
                // 200.
                default: return Json(result, HttpStatusCode.OK);
            }
        }
    }

    public static class ResponseExtensions
    {
        public static Response WithStatusCode(this Response response, HttpStatusCode statusCode)
        {
            response.StatusCode = statusCode;
            return response;
        }
    }

    public interface IResponseFormatter
    {
        Response AsJson<TModel>(TModel model, HttpStatusCode statusCode = HttpStatusCode.OK);
        Response AsText(string contents, string contentType = "text/plain; charset=utf-8");
        Response AsRedirect(string location);
        Response FromStream(Stream stream, string contentType);
    }

    internal class ResponseFormatter : IResponseFormatter
    {
        public Response AsJson<TModel>(TModel model, HttpStatusCode statusCode = HttpStatusCode.OK) => Response.Json(model, statusCode);

        public Response AsText(string contents, string contentType = "text/plain; charset=utf-8") => Response.Text(contents, contentType);

        public Response AsRedirect(string location)
        {
            var response = new Response { StatusCode = HttpStatusCode.SeeOther, ContentType = "" };
            response.Headers["Location"] = location;
            return response;
        }

        public Response FromStream(Stream stream, string contentType) => new Response
        {
            ContentType = contentType,
            Contents = output => { if (stream == null) return; using (stream) stream.CopyTo(output); }
        };
    }
}

namespace Nancy.Responses.Negotiation
{
    // The API answers every negotiated result as JSON (or the given content type), with the given status.
    public class Negotiator
    {
        private HttpStatusCode statusCode = HttpStatusCode.OK;
        private string contentType;
        private object model;
        private bool hasModel;

        public Negotiator(NancyContext context) { Context = context; }

        public NancyContext Context { get; }

        public Negotiator WithStatusCode(HttpStatusCode statusCode) { this.statusCode = statusCode; return this; }
        public Negotiator WithContentType(string contentType) { this.contentType = contentType; return this; }
        public Negotiator WithModel(object model) { this.model = model; hasModel = true; return this; }

        internal Response ToResponse()
        {
            var response = hasModel ? Response.Json(model, statusCode) : new Response { StatusCode = statusCode, ContentType = "" };
            if (contentType != null) response.ContentType = contentType;
            return response;
        }
    }
}

namespace Nancy.Json
{
    public static class JsonSettings
    {
        // Newtonsoft's defaults: public properties and fields, as declared.
        public static JsonSerializerSettings Serializer { get; set; } = new JsonSerializerSettings();
    }
}
