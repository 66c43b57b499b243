// Stand-in for Nancy 1.x (NuGet serves none): NancyModule with its route builders (Get/Post/Delete),
// Before/After hooks, Context/Request/Response/Negotiate/View; the route, and the request context.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using Nancy.Bootstrapper;
using Nancy.Responses.Negotiation;
using Nancy.Security;

namespace Nancy
{
    public interface INancyModule
    {
        BeforePipeline Before { get; set; }
        AfterPipeline After { get; set; }
        NancyContext Context { get; set; }
        Request Request { get; }
        IResponseFormatter Response { get; }
        bool RouteExecuting { get; }
    }

    public abstract class NancyModule : INancyModule
    {
        private readonly List<Route> routes = new List<Route>();

        /// <summary>
        /// Only GET, POST and DELETE routes can be declared, and there is no constructor taking a
        /// module path, unlike Nancy, which also offers Put, Patch, Head and Options and prefixes
        /// routes with the module path.
        /// </summary>
        protected NancyModule()
        {
            Get = new RouteBuilder("GET", this);
            Post = new RouteBuilder("POST", this);
            Delete = new RouteBuilder("DELETE", this);
            View = new ViewRenderer(this);
        }

        public RouteBuilder Get { get; }
        public RouteBuilder Post { get; }
        public RouteBuilder Delete { get; }

        public BeforePipeline Before { get; set; } = new BeforePipeline();
        public AfterPipeline After { get; set; } = new AfterPipeline();
        public NancyContext Context { get; set; }
        public Request Request => Context?.Request;
        public IResponseFormatter Response { get; } = new ResponseFormatter();
        public Negotiator Negotiate => new Negotiator(Context);
        public ViewRenderer View { get; }
        public bool RouteExecuting { get; internal set; }
        public IReadOnlyList<Route> Routes => routes;

        public class RouteBuilder
        {
            private readonly string method;
            private readonly NancyModule module;

            public RouteBuilder(string method, NancyModule module)
            {
                this.method = method;
                this.module = module;
            }

            public Func<dynamic, dynamic> this[string path]
            {
                set { module.routes.Add(new Route(method, path, value)); }
            }
        }
    }

    public class Route
    {
        public Route(string method, string path, Func<dynamic, dynamic> action)
        {
            Description = new RouteDescription(method, path);
            Action = action;
        }

        public RouteDescription Description { get; }
        public Func<dynamic, dynamic> Action { get; }
    }

    public class RouteDescription
    {
        public RouteDescription(string method, string path)
        {
            Method = method;
            Path = path;
        }

        public string Method { get; }
        public string Path { get; }
    }

    public class NancyContext
    {
        public Request Request { get; set; }
        public Response Response { get; set; }
        public IUserIdentity CurrentUser { get; set; }
        public Route ResolvedRoute { get; set; }
        public dynamic Parameters { get; set; } = new DynamicDictionary();
        public IDictionary<string, object> Items { get; } = new Dictionary<string, object>();
    }

    // Thrown by a security check made while the route runs; the engine sends its Response.
    public class RouteExecutionEarlyExitException : Exception
    {
        public RouteExecutionEarlyExitException(Response response, string reason = null) : base(reason ?? "Route exited early")
        {
            Response = response;
        }

        public Response Response { get; }
    }

    // View["relative/path.html", model]: the file under the root path, with @Model.Prop (raw) and
    // @!Model.Prop (html-encoded) replaced by the model's property or field values.
    public class ViewRenderer
    {
        private static readonly Regex Token = new Regex(@"@(!?)Model((?:\.\w+)*)");
        private readonly NancyModule module;

        public ViewRenderer(NancyModule module) { this.module = module; }

        public Response this[string viewName] => this[viewName, null];

        public Response this[string viewName, object model]
        {
            get
            {
                // The view is read only from the root path joined with the given name, while Nancy
                // searches its view location conventions, such as a views folder.
                var file = Path.Combine(new DefaultRootPathProvider().GetRootPath(), viewName.TrimStart('/', '~'));
                if (!File.Exists(file)) throw new FileNotFoundException("View not found: " + viewName, file);
                var html = Token.Replace(File.ReadAllText(file), m =>
                {
                    var value = Resolve(model, m.Groups[2].Value);
                    var text = value == null ? "" : Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture);
                    return m.Groups[1].Value == "!" ? WebUtility.HtmlEncode(text) : text;
                });
                return Response.Text(html, "text/html; charset=utf-8");
            }
        }

        private static object Resolve(object value, string path)
        {
            foreach (var name in path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (value == null) return null;
                var type = value.GetType();
                var flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
                var property = type.GetProperty(name, flags);
                var field = property == null ? type.GetField(name, flags) : null;
                value = property != null ? property.GetValue(value) : field?.GetValue(value);
            }
            return value;
        }
    }
}
