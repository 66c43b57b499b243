// Stand-in for Nancy 1.x (NuGet serves none): the bootstrapper (container, conventions, startup, engine),
// the root path, the application's assemblies, and static content conventions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Nancy.Bootstrapper;
using Nancy.Conventions;
using Nancy.TinyIoc;

namespace Nancy
{
    public class DefaultNancyBootstrapper
    {
        private readonly object gate = new object();
        private INancyEngine engine;

        protected virtual void ConfigureApplicationContainer(TinyIoCContainer container) { }
        protected virtual void ConfigureConventions(NancyConventions nancyConventions) { }
        protected virtual void ApplicationStartup(TinyIoCContainer container, IPipelines pipelines) { }

        // Runs the configuration and startup once, then collects the modules' routes.
        public void Initialise()
        {
            lock (gate)
            {
                if (engine != null) return;
                var container = new TinyIoCContainer();
                ConfigureApplicationContainer(container);
                var conventions = new NancyConventions();
                ConfigureConventions(conventions);
                var pipelines = new Pipelines();
                ApplicationStartup(container, pipelines);
                engine = new NancyEngine(pipelines, conventions, RouteTable.Build());
            }
        }

        public INancyEngine GetEngine()
        {
            Initialise();
            return engine;
        }
    }

    public class DefaultRootPathProvider
    {
        // The ASP.NET host records the application root as the domain's ".appPath"; HostingEnvironment itself is not read, since
        // touching it outside a host swaps the configuration for the web one.
        public string GetRootPath() => AppDomain.CurrentDomain.GetData(".appPath") as string ?? AppDomain.CurrentDomain.BaseDirectory;
    }

    // The assemblies loaded in the AppDomain plus those in its folder and bin folder, scanned when they reference Nancy.
    internal static class AppAssemblies
    {
        public static IEnumerable<Type> ConcreteTypes(Type baseType)
        {
            LoadFolderAssemblies();
            var nancy = typeof(NancyModule).Assembly;
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a == nancy || a.GetReferencedAssemblies().Any(r => r.Name == nancy.GetName().Name))
                .SelectMany(Types)
                .Where(t => t.IsClass && !t.IsAbstract && baseType.IsAssignableFrom(t) && t != baseType)
                .ToList();
        }

        private static IEnumerable<Type> Types(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        private static void LoadFolderAssemblies()
        {
            var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name), StringComparer.OrdinalIgnoreCase);
            var folders = new[] { AppDomain.CurrentDomain.BaseDirectory }
                .Concat((AppDomain.CurrentDomain.RelativeSearchPath ?? "").Split(';').Where(p => p.Length > 0)
                    .Select(p => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, p)))
                .Where(Directory.Exists).Distinct();
            foreach (var file in folders.SelectMany(f => Directory.GetFiles(f, "*.dll")))
            {
                try
                {
                    var name = AssemblyName.GetAssemblyName(file);
                    if (loaded.Add(name.Name)) Assembly.Load(name);
                }
                catch (Exception) { /* not a loadable .NET assembly */ }
            }
        }
    }
}

namespace Nancy.TinyIoc
{
    // The application container; the files only pass it around.
    public class TinyIoCContainer { }
}

namespace Nancy.Conventions
{
    public class NancyConventions
    {
        // Each convention gets the context and the root path, and answers with a Response or null.
        public IList<Func<NancyContext, string, Response>> StaticContentsConventions { get; } = new List<Func<NancyContext, string, Response>>();
    }

    public static class StaticContentConventionBuilder
    {
        // Serves the files under contentPath (relative to the root path, or absolute) at the URL prefix requestedPath.
        public static Func<NancyContext, string, Response> AddDirectory(string requestedPath, string contentPath = null, params string[] allowedExtensions)
        {
            var prefix = "/" + requestedPath.Trim('/') + "/";
            return (context, rootPath) =>
            {
                var path = context.Request.Path;
                if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return null;
                var folder = Path.GetFullPath(Path.Combine(rootPath, contentPath ?? requestedPath.Trim('/'))).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var relative = path.Substring(prefix.Length).TrimStart('/', '\\');
                string file;
                try { file = Path.GetFullPath(Path.Combine(folder, relative)); }
                catch (Exception) { return null; }
                if (!file.StartsWith(folder, StringComparison.Ordinal) || !File.Exists(file)) return null;
                if (allowedExtensions.Length > 0 && !allowedExtensions.Any(e => file.EndsWith("." + e.TrimStart('.'), StringComparison.OrdinalIgnoreCase))) return null;
                return new Response
                {
                    ContentType = System.Web.MimeMapping.GetMimeMapping(file),
                    Contents = stream => { using (var input = File.OpenRead(file)) input.CopyTo(stream); }
                };
            };
        }
    }
}
