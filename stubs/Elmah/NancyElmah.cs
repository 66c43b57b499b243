// Stand-in for Nancy.Elmah (NuGet serves none): errors reaching Nancy's OnError go to the ELMAH log, and
// GET /{elmahPath} lists the logged errors as JSON (to requests from this machine only).
using System;
using System.Linq;
using System.Text;
using System.Web;
using Elmah;
using Nancy.Bootstrapper;
using Nancy.Extensions;
using Newtonsoft.Json;

namespace Nancy.Elmah
{
    public static class Elmahlogging
    {
        public static void Enable(IPipelines pipelines, string elmahPath)
        {
            var path = "/" + elmahPath.Trim('/');
            pipelines.OnError.AddItemToStartOfPipeline((ctx, ex) =>
            {
                ErrorSignal.FromCurrentContext().Raise(ex);
                return null;
            });
            pipelines.BeforeRequest.AddItemToStartOfPipeline(ctx =>
            {
                if (ctx.Request.Method != "GET" || !string.Equals(ctx.Request.Path.TrimEnd('/'), path, StringComparison.OrdinalIgnoreCase)) return null;
                if (!ctx.Request.IsLocal()) return new Response { StatusCode = HttpStatusCode.Forbidden };
                var log = ErrorLog.GetDefault(HttpContext.Current);
                var errors = (log?.GetErrors(200) ?? new Error[0]).Select(e => new { e.Time, e.Type, e.Message, e.HostName, e.ApplicationName, e.Detail });
                var json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(errors));
                return new Response { ContentType = "application/json; charset=utf-8", Contents = s => s.Write(json, 0, json.Length) };
            });
        }
    }
}
