// Stand-in for Nancy 1.x (NuGet serves none): the engine that runs one request: static content, the
// application's before hooks, route resolution (most specific match), module hooks, the route, after hooks,
// and OnError for any exception.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Nancy.Bootstrapper;
using Nancy.Conventions;

namespace Nancy
{
    public interface INancyEngine
    {
        NancyContext HandleRequest(Request request);
    }

    internal class NancyEngine : INancyEngine
    {
        private readonly IPipelines pipelines;
        private readonly NancyConventions conventions;
        private readonly IReadOnlyList<RouteEntry> routes;
        private readonly string rootPath = new DefaultRootPathProvider().GetRootPath();

        public NancyEngine(IPipelines pipelines, NancyConventions conventions, IReadOnlyList<RouteEntry> routes)
        {
            this.pipelines = pipelines;
            this.conventions = conventions;
            this.routes = routes;
        }

        public NancyContext HandleRequest(Request request)
        {
            var context = new NancyContext { Request = request };
            context.Response = Guarded(context, () => StaticContent(context) ?? pipelines.BeforeRequest.Invoke(context) ?? Dispatch(context));
            context.Response = Guarded(context, () => { pipelines.AfterRequest.Invoke(context); return context.Response; });
            if (request.Method == "HEAD") context.Response.Contents = stream => { };
            return context;
        }

        private Response Guarded(NancyContext context, Func<Response> step)
        {
            try
            {
                return step() ?? new Response { StatusCode = HttpStatusCode.InternalServerError };
            }
            catch (RouteExecutionEarlyExitException early)
            {
                return early.Response;
            }
            catch (Exception ex)
            {
                try
                {
                    return pipelines.OnError.Invoke(context, ex) ?? Response.Text("Internal Server Error", "text/plain; charset=utf-8").WithStatusCode(HttpStatusCode.InternalServerError);
                }
                catch (Exception inner)
                {
                    Console.Error.WriteLine("Nancy: OnError failed: " + inner);
                    return Response.Text("Internal Server Error", "text/plain; charset=utf-8").WithStatusCode(HttpStatusCode.InternalServerError);
                }
            }
        }

        private Response StaticContent(NancyContext context)
        {
            if (context.Request.Method != "GET" && context.Request.Method != "HEAD") return null;
            return conventions.StaticContentsConventions.Select(c => c(context, rootPath)).FirstOrDefault(r => r != null);
        }

        private Response Dispatch(NancyContext context)
        {
            var request = context.Request;
            var segments = RouteEntry.Split(request.Path);
            var method = request.Method == "HEAD" ? "GET" : request.Method;
            var matches = routes.Select(r => new { Entry = r, Captures = r.Match(segments) }).Where(m => m.Captures != null).ToList();
            if (matches.Count == 0) return HttpStatusCode.NotFound;

            var allow = string.Join(", ", matches.Select(m => m.Entry.Method).Distinct());
            if (method == "OPTIONS")
            {
                var options = new Response { ContentType = "" };
                options.Headers["Allow"] = allow;
                return options;
            }

            var best = matches.Where(m => m.Entry.Method == method).OrderByDescending(m => m.Entry.Score).FirstOrDefault();
            if (best == null)
            {
                var notAllowed = new Response { StatusCode = HttpStatusCode.MethodNotAllowed, ContentType = "" };
                notAllowed.Headers["Allow"] = allow;
                return notAllowed;
            }

            var module = RouteTable.CreateModule(best.Entry.ModuleType);
            var route = best.Entry.Index < module.Routes.Count && module.Routes[best.Entry.Index].Description.Path == best.Entry.Path
                ? module.Routes[best.Entry.Index]
                : module.Routes.First(r => r.Description.Method == best.Entry.Method && r.Description.Path == best.Entry.Path);
            module.Context = context;
            context.ResolvedRoute = route;
            context.Parameters = best.Captures;

            var response = module.Before.Invoke(context);
            if (response == null)
            {
                module.RouteExecuting = true;
                try
                {
                    object result = route.Action(best.Captures);
                    response = Response.FromResult(result);
                }
                catch (RouteExecutionEarlyExitException early)
                {
                    response = early.Response;
                }
            }
            context.Response = response;
            module.After.Invoke(context);
            return context.Response;
        }
    }

    internal class RouteEntry
    {
        private readonly string[] literals, names, constraints;

        public RouteEntry(Type moduleType, int index, RouteDescription description)
        {
            ModuleType = moduleType;
            Index = index;
            Method = description.Method;
            Path = description.Path;
            var parts = Split(Path);
            literals = new string[parts.Length];
            names = new string[parts.Length];
            constraints = new string[parts.Length];
            for (var i = 0; i < parts.Length; i++)
            {
                var part = parts[i];
                if (part.StartsWith("{") && part.EndsWith("}"))
                {
                    var inner = part.Substring(1, part.Length - 2).Split(new[] { ':' }, 2);
                    names[i] = inner[0];
                    constraints[i] = inner.Length > 1 ? inner[1].ToLowerInvariant() : null;
                    Score += constraints[i] == null ? 1 : 2;
                }
                else
                {
                    literals[i] = part;
                    Score += 3;
                }
            }
        }

        public Type ModuleType { get; }
        public int Index { get; }
        public string Method { get; }
        public string Path { get; }
        public int Score { get; }

        public static string[] Split(string path) => (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

        public DynamicDictionary Match(string[] segments)
        {
            // A route matches only when it has exactly as many segments as the path, one segment
            // per capture, so the optional ({name?}), greedy ({name*}) and default-valued captures
            // that Nancy supports are not recognised here and stay plain captures with the braces'
            // text as the name.
            if (segments.Length != literals.Length) return null;
            var captures = new DynamicDictionary();
            for (var i = 0; i < segments.Length; i++)
            {
                if (literals[i] != null)
                {
                    if (!string.Equals(literals[i], segments[i], StringComparison.OrdinalIgnoreCase)) return null;
                }
                else if (Satisfies(constraints[i], segments[i])) captures[names[i]] = segments[i];
                else return null;
            }
            return captures;
        }

        private static bool Satisfies(string constraint, string value)
        {
            var inv = CultureInfo.InvariantCulture;
            // Only these seven constraint names are checked, and any other name lets every value
            // through; Nancy also has constraints such as min, max, range, length and email.
            switch (constraint)
            {
                case "int": return int.TryParse(value, NumberStyles.Integer, inv, out _);
                case "long": return long.TryParse(value, NumberStyles.Integer, inv, out _);
                case "decimal": return decimal.TryParse(value, NumberStyles.Number, inv, out _);
                case "bool": return bool.TryParse(value, out _);
                case "guid": return Guid.TryParse(value, out _);
                case "datetime": return ValueConverter.ParseDate(value) != null;
                case "alpha": return value.All(char.IsLetter);
                default: return true;
            }
        }
    }

    // The routes of every module found in the application's assemblies.
    internal static class RouteTable
    {
        public static IReadOnlyList<RouteEntry> Build()
        {
            var entries = new List<RouteEntry>();
            // Only modules with a public parameterless constructor are listed, because Activator
            // builds them in CreateModule; Nancy instead resolves module constructor arguments
            // from its container.
            foreach (var type in AppAssemblies.ConcreteTypes(typeof(NancyModule)).Where(t => t.GetConstructor(Type.EmptyTypes) != null))
            {
                try
                {
                    var module = CreateModule(type);
                    entries.AddRange(module.Routes.Select((r, i) => new RouteEntry(type, i, r.Description)));
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine($"Nancy: module {type.FullName} skipped, its constructor failed: {ex}");
                }
            }
            return entries;
        }

        public static NancyModule CreateModule(Type type)
        {
            try
            {
                return (NancyModule)Activator.CreateInstance(type);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
