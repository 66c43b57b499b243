// Stand-in for the outside servers the program calls: one HTTP server on 127.0.0.1 that answers as the sibling "Alunos"
// school app (api/schoolapp/...), reCAPTCHA's verification (recaptcha/api/siteverify), Edu-Connect's API (educonnect/api/...),
// SIGE's single sign-on (sige/SSO/...) and the activity-plan app (api/questionary...).
// Usage: mono OutsideServers.exe <port> <reCAPTCHA secret> [pid to outlive: the server stops when that process ends]
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace OutsideServers
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: OutsideServers.exe <port> <reCAPTCHA secret> [parent pid]");
                return 2;
            }
            var alunos = new AlunosApp();
            var recaptcha = new RecaptchaVerify(args[1]);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            try { listener.Start(); }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"cannot serve on 127.0.0.1:{port}: {ex.Message}");
                return 1;
            }
            if (args.Length > 2 && int.TryParse(args[2], out var parent)) WatchParent(parent);
            Console.WriteLine($"outside servers on http://127.0.0.1:{port}/");
            while (true)
            {
                var ctx = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx, alunos, recaptcha));
            }
        }

        private static void Serve(HttpListenerContext ctx, AlunosApp alunos, RecaptchaVerify recaptcha)
        {
            try
            {
                string body;
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                var path = ctx.Request.Url.AbsolutePath.Trim('/').ToLowerInvariant();
                var method = ctx.Request.HttpMethod;
                var answer = alunos.Handle(method, path, body) ?? recaptcha.Handle(method, path, body)
                    ?? EduConnectApi.Handle(ctx.Request, path, body)
                    ?? SigeSso.Handle(ctx.Request, path, body)
                    ?? PaaApp.Handle(method, path, body);
                if (answer == null) Write(ctx, 404, new { error = "not found: " + method + " /" + path });
                else if (answer is Resposta r) Write(ctx, r.Status, r.Corpo);
                else Write(ctx, 200, answer);
            }
            catch (Exception ex)
            {
                try { Write(ctx, 500, new { error = ex.Message }); }
                catch { ctx.Response.StatusCode = 500; ctx.Response.Close(); }
            }
        }

        private static void Write(HttpListenerContext ctx, int status, object answer)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        /// <summary>Ends this server when the process that started it (e.g. a test run) is gone.</summary>
        private static void WatchParent(int pid)
        {
            new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(1000);
                    try { if (Process.GetProcessById(pid).HasExited) break; }
                    catch (ArgumentException) { break; }
                }
                Environment.Exit(0);
            }) { IsBackground = true }.Start();
        }
    }
}
